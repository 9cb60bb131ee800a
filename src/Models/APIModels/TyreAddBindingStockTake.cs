namespace GarroVia.Core.Models.APIModels
{
    /// <summary>
    /// An unknown serial found during a stock take; TyreId is set once the tyre is created.
    /// </summary>
    public class TyreAddBindingStockTake : TyreAddBinding
    {
        public int? TyreId { get; set; }
    }
}
