/*
 * Holds optional tyre observation search criteria; each nullable field stays null unless set, and
 * TyreIds carries a list of tyre ids.
 */
using System.Collections.Generic;

namespace GarroVia.Core.Models.APIModels
{
    public class TyreObservationSearchBinding
    {
        public int? Page { get; set; }

        public int? PageSize { get; set; }

        public int? TyreLifeId { get; set; }

        public int? LocationId { get; set; }

        public int? InspectionId { get; set; }

        public bool? Resolved { get; set; }

        public List<int> TyreIds { get; set; }
    }
}
