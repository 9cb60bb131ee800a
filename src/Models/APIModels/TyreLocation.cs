/*
 * Where a tyre life is, by LocationType, as a site id or a vehicle and tyre position, with the
 * last inspection recorded there.
 */
using GarroVia.Core.Models.Vehicle;

namespace GarroVia.Core.Models.APIModels
{
    public class TyreLocation
    {
        public int Id { get; set; }
        public LocationType LocationType { get; set; }
        public int? SiteId { get; set; }
        public int? VehicleId { get; set; }
        public int? TyrePositionId { get; set; }
        public TirePosition TyrePosition { get; set; }
        public TyreInspection LastInspection { get; set; }
    }
}
