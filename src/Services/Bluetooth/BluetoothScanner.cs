/*
 * Polls a platform Bluetooth service for incoming text on a background thread and keeps track of
 * scanned devices and the current connection. Run starts a loop that keeps going while IsRunning
 * is true. While a device set by Connect is present, each pass fetches data, appends it to
 * DataFeed and raises OnReceive on that background thread. With no device, each pass sleeps 100 ms
 * instead. Stop only clears the flag, so the loop ends after its current pass, and each call to
 * Scan replaces DeviceList with a new collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarroVia.Core.Services.Bluetooth
{
    public class BluetoothScanner : IBluetoothScanner
    {
        private Thread thread;
        public event ReceiveHandler OnReceive;

        public ObservableCollection<string> DataFeed { get; set; }
        public ObservableCollection<Device> DeviceList { get; set; }
        public Device CurrentDevice { get; set; }
        public bool IsRunning { get; set; }

        public BluetoothScanner() => DataFeed = new ObservableCollection<string>();

        public void Run()
        {
            IsRunning = true;
            thread = new Thread(() =>
            {
                while (IsRunning)
                {
                    if (CurrentDevice != null)
                    {
                        var data = DependencyService.Get<IBluetoothManager>().GetData();
                        if (data != null)
                        {
                            DataFeed.Add(data);
                            this.Received(this, new ReceiveArgs(data));
                        }
                    }
                    else
                    {
                        // The sleep keeps the loop from spinning while no device is set; when a
                        // device is set, the loop adds no pause of its own between GetData calls.
                        Thread.Sleep(100);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop() => IsRunning = false;

        public async Task<bool> Connect(Device device)
        {
            // CurrentDevice is cleared before the attempt, so a null device or a failed connect
            // leaves no device selected and the read loop idles.
            CurrentDevice = null;
            if (device == null) return false;
            if (await DependencyService.Get<IBluetoothManager>().ConnectToDevice(device))
            {
                CurrentDevice = device;
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Disconnect()
        {
            DependencyService.Get<IBluetoothManager>().CloseDeviceConnection();
            CurrentDevice = null;
        }

        public IEnumerable<Device> Scan()
        {
            DeviceList = new ObservableCollection<Device>();
            foreach (Device device in DependencyService.Get<IBluetoothManager>().GetDevices())
            {
                DeviceList.Add(device);
            }
            return DeviceList;
        }

        private void Received(object o, ReceiveArgs e) => OnReceive?.Invoke(o, e);

        public async Task CheckPermissions() => await DependencyService.Get<IBluetoothManager>().CheckPermissions();
    }
}
