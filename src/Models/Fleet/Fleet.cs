/*
 * A fleet by id and name, which a vehicle's FleetId refers to.
 */
namespace GarroVia.Core.Models.Fleet
{
    public class Fleet
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
