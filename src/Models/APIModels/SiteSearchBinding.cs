/*
 * Filters and paging for a site search. Every field except SortOrder is nullable and can be left
 * unset, and Exclude lists ids.
 */
using System.Collections.Generic;

namespace GarroVia.Core.Models.APIModels
{
    public class SiteSearchBinding
    {
        public int? Page { get; set; }
        public int? PageSize { get; set; }
        public string Search { get; set; }
        public int? SiteTypeId { get; set; }
        public bool? Active { get; set; }
        public List<int> Exclude { get; set; }
        public bool? Inspected { get; set; }
        public SortOrders SortOrder { get; set; }
    }
}
