/*
 * Settings for a tyre search: a callback that receives the chosen TyreOverview, a cancel callback,
 * a site and flags for the site filter. The nullable stocktake and exclusion members stay null
 * unless set.
 */
using GarroVia.Core.Models.APIModels;
using System;

namespace GarroVia.Core.Models.Navigation
{
    public class TyreSearchParameter
    {
        public Action<TyreOverview> OnSelect { get; set; }
        public System.Action OnCancel { get; set; }
        public bool HideSiteFilter { get; set; }
        public Site Site { get; set; }
        public bool? StocktakeFound { get; set; }
        public Guid? StocktakeId { get; set; }
        public bool? ExcludeSite { get; set; }
    }

}
