/*
 * Holds a device's name and a connected flag as plain settable properties.
 */
namespace GarroVia.Core.Services.Bluetooth
{
    public class Device
    {
        public string Name { get; set; }
        public bool Connected { get; set; }
    }
}
