/*
 * Whether a value came from the user (0, the default) or from a probe.
 */
namespace GarroVia.Core.Models.Vehicle
{
    public enum InputType
    {
        User,
        Probe
    }
}
