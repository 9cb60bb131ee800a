/*
 * Navigation payload pairing a stocktake with its site; RefreshSite starts true unless a caller
 * sets it false.
 */
using GarroVia.Core.Models.APIModels;

namespace GarroVia.Core.Models.Navigation
{
    public class StocktakeParamenter
    {
        public Stocktake Stocktake { get; set; }
        public Site Site { get; set; }
        public bool RefreshSite { get; set; } = true;
    }
}
