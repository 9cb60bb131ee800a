/*
 * Carries a vehicle, one of its tire positions and the tyre overview for that position as a single
 * navigation argument, all set together through the constructor.
 */
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Models.APIModels;

namespace GarroVia.Core.ViewModels
{
    public class TirePositionNavigation
    {
        public Models.Vehicle.Vehicle Vehicle { get; set; }
        public TirePosition TirePosition { get; set; }
        public TyreOverview Tyre { get; set; }

        public TirePositionNavigation(Models.Vehicle.Vehicle vehicle, TirePosition tirePosition, TyreOverview tyre)
        {
            Vehicle = vehicle;
            TirePosition = tirePosition;
            Tyre = tyre;
        }
    }
}
