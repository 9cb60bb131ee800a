/*
 * Declares Bluetooth operations: a permission check and device listing. It also covers an
 * awaitable connect that reports success as a bool, reading data as a string, and closing the
 * connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Bluetooth
{
    public interface IBluetoothManager
    {
        IEnumerable<Device> GetDevices();
        Task<bool> ConnectToDevice(Device device);
        void CloseDeviceConnection();
        string GetData();
        Task CheckPermissions();
    }
}
