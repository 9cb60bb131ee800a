using GarroVia.Core.Models.APIModels;

namespace GarroVia.Core.Models.Vehicle
{
    /// <summary>
    /// Index counts wheels from the left of its axle; Position is the vehicle-wide number.
    /// </summary>
    public class TirePosition
    {
        public int Id { get; set; }
        public int AxleId { get; set; }
        public Axle Axle { get; set; }
        public int Index { get; set; }
        public int Position { get; set; }
        public TyreLocation CurrentLocation { get; set; }
    }
}
