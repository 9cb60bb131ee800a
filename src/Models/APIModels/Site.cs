/*
 * A site with its type and address; LastStockTakeDate may be null, so callers must handle that
 * before formatting it.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class Site
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FormattedAddress { get; set; }
        public int SiteTypeId { get; set; }
        public SiteType SiteType { get; set; }
        public bool IsActive { get; set; }
        public DateTime? LastStockTakeDate { get; set; }
    }
}
