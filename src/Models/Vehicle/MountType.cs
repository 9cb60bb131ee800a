/*
 * Operations a mount step can perform, from Mounting (0, the default) to MovingToSpare (6).
 */
namespace GarroVia.Core.Models.Vehicle
{
    public enum MountType
    {
        Mounting,
        Inspecting,
        RemovingToSite,
        Rotating,
        MovingToSite,
        RemovingToSpare,
        MovingToSpare
    }
}
