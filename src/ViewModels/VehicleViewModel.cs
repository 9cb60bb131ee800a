// Placeholder until issue 5 writes VehicleViewModel (VehicleView is not in the build yet): only the type
// that a vehicle row (VehiclesViewModel), TyreViewModel and TirePositionViewModel navigate to.
using GarroVia.Core.ViewModels.Base;

namespace GarroVia.Core.ViewModels
{
    public class VehicleViewModel : ViewModelBase
    {
    }
}
