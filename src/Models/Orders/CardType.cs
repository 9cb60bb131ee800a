/*
 * Pairs a numeric card type id with its name, both settable.
 */
namespace GarroVia.Core.Models.Orders
{
    public class CardType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
