using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System.Collections.Generic;

namespace GarroVia.Core.Models.APIModels
{
    /// <summary>
    /// Paging request body. Null values leave paging to the server. Exclude lists ids to leave out
    /// of the results.
    /// </summary>
    public class FleetSearchBinding
    {
        /// <summary>
        /// The current page.
        /// </summary>
        public int? Page { get; set; }
        /// <summary>
        /// The number of items to return per page.
        /// </summary>
        public int? PageSize { get; set; }

        /// <summary>
        /// Ids to exclude from the result set.
        /// </summary>
        public List<int> Exclude { get; set; }
    }
}
