/*
 * Order states from Submitted (0) to Cancelled (5); Submitted is the default.
 */
namespace GarroVia.Core.Models.Orders
{
    public enum OrderStatus
    {
        Submitted,
        AwaitingValidation,
        StockConfirmed,
        Paid,
        Shipped,
        Cancelled,
    }
}
