/*
 * Site contract: GetSites returns one PagedResult page of sites, and GetSite fetches a single site
 * by int id with no cancellation token.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface ISitesService
    {
        /// <summary>
        /// Only token is required; sortOrder falls back to NameAsc and cancellationToken to
        /// default, which never cancels.
        /// </summary>
        Task<ResponseObject<PagedResult<Site>>> GetSites(string token, int? page = null, int? pageSize = null, string search = null, int? siteTypeId = null, bool? active = null, SortOrders sortOrder = SortOrders.NameAsc, List<int> exclude = null, bool? Inspected = null, CancellationToken cancellationToken = default);

        Task<ResponseObject<Site>> GetSite(string token, int siteId);
    }
}
