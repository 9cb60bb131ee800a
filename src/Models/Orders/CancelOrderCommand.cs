/*
 * Wraps the number of an order to cancel; the number is set at construction and is read-only
 * afterwards.
 */
namespace GarroVia.Core.Models.Orders
{
    public class CancelOrderCommand
    {
        public int OrderNumber { get; }

        public CancelOrderCommand(int orderNumber)
        {
            OrderNumber = orderNumber;
        }
    }
}
