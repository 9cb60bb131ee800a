/*
 * Holds a longitude and latitude as plain doubles, with no range checks, so any value is accepted.
 */
namespace GarroVia.Core.Models.Location
{
    public class Location
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }
}
