/*
 * Whether an odometer counts distance (0, the default) or work hours.
 */
namespace GarroVia.Core.Models.Vehicle
{
    public enum OdometerMetric
    {
        Distance,
        WorkHours
    }
}
