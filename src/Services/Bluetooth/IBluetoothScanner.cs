/*
 * Declares a Bluetooth scanner that lists devices and connects to one. Incoming data arrives
 * through the OnReceive event, and Run, Stop and IsRunning control reception.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Bluetooth
{
    /// <summary>
    /// Signature for OnReceive handlers: a sender plus ReceiveArgs.
    /// </summary>
    public delegate void ReceiveHandler(object o, ReceiveArgs e);

    public interface IBluetoothScanner
    {
        Task CheckPermissions();

        void Run();

        void Stop();

        bool IsRunning { get; set; }

        Task<bool> Connect(Device device);

        void Disconnect();

        Device CurrentDevice { get; }

        IEnumerable<Device> Scan();

        event ReceiveHandler OnReceive;
    }
}
