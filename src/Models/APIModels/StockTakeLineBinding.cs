/*
 * One tyre line sent within the stock take given by StockTakeId, flagged when its location is
 * incorrect.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class StockTakeLineBinding
    {
        public int TyreId { get; set; }
        public int TyreLifeId { get; set; }
        public bool IncorrectLocation { get; set; }
        public Guid StockTakeId { get; set; }
    }
}
