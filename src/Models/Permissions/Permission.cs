/*
 * Device permissions the app can query; Unknown is 0, so an unset value reads as Unknown.
 */
namespace GarroVia.Core.Models.Permissions
{
    public enum Permission
    {
        Unknown,
        Location,
        LocationAlways,
        LocationWhenInUse,
        WriteExternalStorage,
        ReadExternalStorage,
        BluetoothConnect
    }
}
