/*
 * The body for creating a tyre: serial, size, pattern, start date, tread depth, cost, site and
 * note.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class TyreAddBinding
    {
        /// <summary>
        /// New tyres are active unless the caller clears this.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public double OriginalTreadDepth { get; set; }
        public int PatternId { get; set; }
        public string Serial { get; set; }
        public int SizeId { get; set; }
        public DateTime Start { get; set; }
        public int SiteId { get; set; }
        public string Note { get; set; }
        public double PurchaseCost { get; set; }
    }
}
