/*
 * Reasons a location lookup fails: no position is available, or access is not authorized.
 */
namespace GarroVia.Core.Models.Location
{
    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }
}
