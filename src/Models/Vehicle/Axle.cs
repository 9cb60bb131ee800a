/*
 * One axle of a vehicle with its type, tyre size, recommended pressure and the tyre positions
 * across it.
 */
using System.Collections.Generic;

namespace GarroVia.Core.Models.Vehicle
{
    public class Axle
    {
        public int Id { get; set; }
        public int VehicleId { get; set; }
        public Vehicle Vehicle { get; set; }
        public int SizeId { get; set; }
        public double RecommendedPressure { get; set; }
        public AxleType AxleType { get; set; }
        public List<TirePosition> TirePositions { get; set; }
    }
}
