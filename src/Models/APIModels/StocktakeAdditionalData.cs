/*
 * Tyres to create from a stock take; the list starts empty, not null.
 */
using System.Collections.Generic;

namespace GarroVia.Core.Models.APIModels
{
    public class StocktakeAdditionalData
    {
        public List<TyreAddBindingStockTake> TyresToAdd { get; set; } = new List<TyreAddBindingStockTake>();
    }
}
