namespace GarroVia.Core.Models.Orders
{
    /// <summary>
    /// Only named by ProfileViewModel's Orders list, which nothing fills.
    /// </summary>
    public class Order
    {
    }
}
