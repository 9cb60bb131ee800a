/*
 * One life of a tyre: its pattern, start date, original tread depth, purchase cost and current
 * location.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class TyreLife
    {
        public int Id { get; set; }
        public int TyreId { get; set; }
        public int PatternId { get; set; }
        public Pattern Pattern { get; set; }
        public DateTime Start { get; set; }
        public double OriginalTreadDepth { get; set; }
        public double PurchaseCost { get; set; }
        public TyreLocation CurrentLocation { get; set; }
    }
}
