/*
 * Lists the Bluetooth devices the scanner finds and connects to one the user picks. Initialization
 * starts a scan without waiting for it. A successful connect moves to the settings page, and scan
 * or connect errors appear as alerts.
 */
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Device = GarroVia.Core.Services.Bluetooth.Device;

namespace GarroVia.Core.ViewModels
{
    public class BluetoothViewModel : ViewModelBase
    {
        #region Private members

        private ObservableCollection<Device> _devices;
        private readonly IBluetoothScanner _bluetoothScanner;

        #endregion

        #region Public properties

        public ObservableCollection<Device> Devices
        {
            get { return _devices; }
            set
            {
                _devices = value;
                RaisePropertyChanged(() => Devices);
            }
        }
        #endregion

        #region Commands

        public ICommand OnScan => new Command(() => Scan());
        public ICommand OnConnect => new Command<Services.Bluetooth.Device>(async (x) => await Connect(x));

        #endregion

        public BluetoothViewModel(IBluetoothScanner bluetoothScanner)
        {
            _bluetoothScanner = bluetoothScanner;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Scan is async void, so this returns before the scan ends; IsBusy marks the scan as
            // still running.
            Scan();
            return base.InitializeAsync(navigationData);
        }

        private async void Scan()
        {
            IsBusy = true;
            try
            {
                await _bluetoothScanner.CheckPermissions();
                var devices = _bluetoothScanner.Scan();
                // A null result keeps the previous Devices list.
                if(devices != null)
                {
                    Devices = new ObservableCollection<Device>(devices);
                }
            }
            catch(Exception ex)
            {
                await DialogService.ShowAlertAsync(ex.Message, "Bluetooth Issue" , "Close");
            }
            // Runs after success or a caught error, so the busy state ends in both cases.
            IsBusy = false;
        }

        private async Task Connect(Device device)
        {
            ShowProgress("Connecting...");
            bool response;
            try
            {
                response = await _bluetoothScanner.Connect(device);
            }
            catch(Exception ex)
            {
                // A connection that fails at the Bluetooth layer is shown like a scan error.
                HideProgress();
                await DialogService.ShowAlertAsync(ex.Message, "Bluetooth Issue", "Close");
                return;
            }
            HideProgress();

            // The message is shown only in the failure branch.
            var message = response ? "Connected" : "Failed to connect";

            if (response)
            {
                // After the settings page opens, RemoveLastFromBackStackAsync is called twice.
                await NavigationService.NavigateToAsync<SettingsViewModel>();
                await NavigationService.RemoveLastFromBackStackAsync();
                await NavigationService.RemoveLastFromBackStackAsync();
            }
            else
            {
                await DialogService.ShowAlertAsync(message, "Device", "Close");
            }
        }
    }

}
