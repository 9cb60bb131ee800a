/*
 * Permission check results; Denied is 0, so an unset status reads as Denied, not Unknown.
 */
namespace GarroVia.Core.Models.Permissions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}
