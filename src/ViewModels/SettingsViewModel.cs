/*
 * Backs the settings screen. The user can pick one of three fixed servers, see or drop the
 * connected Bluetooth device, unlock admin options by repeated taps, and log out. A server choice
 * made through SelectedServerOption, or a non-empty Endpoint, goes through UpdateEndpoint, which
 * stores it in the settings service and in GlobalSetting at once. The Bluetooth device is read
 * from the scanner when the page initializes and cleared on disconnect. Logout clears the stored
 * tokens before it moves to the login page and drops the back stack.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading;
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Helpers;
using GarroVia.Core.Models.Navigation;
using GarroVia.Core.Models.User;
using GarroVia.Core.ViewModels.Base;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Device = GarroVia.Core.Services.Bluetooth.Device;

namespace GarroVia.Core.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        #region Variables

        private string _endpoint;
        private ObservableCollection<KeyValuePair<string, string>> _serverOptions;
        private KeyValuePair<string, string> _selectedServerOption;
        private bool _isAdmin;

        /// <summary>
        /// Counts OnEnableAdmin taps. Nothing in this class lowers it, so once it passes four,
        /// IsAdmin stays set for the life of the view model.
        /// </summary>
        private int adminTapCount;

        private readonly ISettingsService _settingsService;
        private readonly IBluetoothScanner _bluetoothScanner;

        #endregion

        #region Getters & Setters

        public ObservableCollection<KeyValuePair<string, string>> ServerOptions
        {
            get => _serverOptions;
            set
            {
                _serverOptions = value; 
                RaisePropertyChanged(() => ServerOptions);
            }
        }

        public KeyValuePair<string, string> SelectedServerOption
        {
            get => _selectedServerOption;
            set
            {
                _selectedServerOption = value;
                RaisePropertyChanged(() => SelectedServerOption);
                // Writes the choice to the stored settings straight away, so picking an option
                // switches servers with no separate save step.
                UpdateEndpoint();
            }
        }

        public bool IsAdmin
        {
            get => _isAdmin;
            set
            {
                _isAdmin = value;
                RaisePropertyChanged(() => IsAdmin);
            }
        }

        public bool LoggedIn => !string.IsNullOrEmpty(_settingsService.AuthAccessToken);

        #endregion

        #region Commands

        public ICommand OnBluetooth => new Command(async () => await Bluetooth());
        public ICommand OnDisconnect => new Command(Disconnect);
        /// <summary>
        /// Taps one to four only count. The fifth is the first where the count exceeds four, and it
        /// unlocks the admin section.
        /// </summary>
        public ICommand OnEnableAdmin => new Command(() =>
        {
            adminTapCount = adminTapCount + 1;
            if (adminTapCount > 4) IsAdmin = true;
        });

        public ICommand LogoutCommand => new Command(async () => await LogoutAsync());

        #endregion

        public SettingsViewModel(IBluetoothScanner bluetoothScanner, ISettingsService settingsService)
        {
            _settingsService = settingsService;

            _bluetoothScanner = bluetoothScanner;

            // Assigned to the field, not the property, so no setter runs and nothing is written
            // back while the object is built.
            _endpoint = _settingsService.UrlBase;
             
            List<KeyValuePair<string, string>> options = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Development", "https://dev.stockapp.example"),
                new KeyValuePair<string, string>("User Acceptance", "https://uat.stockapp.example"),
                new KeyValuePair<string, string>("Production", "https://portal.stockapp.example")
            };
        
            // The stored URL chooses the matching option. If it matches none, FirstOrDefault
            // yields the default pair with a null Value, which UpdateEndpoint ignores.
            _selectedServerOption = options.FirstOrDefault(x => x.Value == _settingsService.UrlBase);
            _serverOptions = new ObservableCollection<KeyValuePair<string, string>>(options);
        }

        #region Getters & Setters

        public string Endpoint
        {
            get => _endpoint;
            set
            {
                _endpoint = value;
                // A non-empty value re-applies the currently selected server option through
                // UpdateEndpoint. An empty value only updates the field and the binding.
                if (!string.IsNullOrEmpty(_endpoint))
                {
                    UpdateEndpoint();
                }

                RaisePropertyChanged(() => Endpoint);
            }
        }

        public bool UserIsLogged => !string.IsNullOrEmpty(_settingsService.AuthAccessToken);

        public Device Device
        {
            get => _device;
            set
            {
                _device = value;
                RaisePropertyChanged(() => Device);
            }
        }

        #endregion
        
        private Device _device;

        public override Task InitializeAsync(object navigationData)
        {
            UpdateInfoBluetoothDevice();
            return base.InitializeAsync(navigationData);
        }

        private void UpdateInfoBluetoothDevice()
        {
            // Takes a snapshot of the scanner's current device when the page initializes. A device
            // connected later shows up only after another initialization or an explicit set of
            // Device.
            Device = _bluetoothScanner.CurrentDevice;
        }

        private void UpdateEndpoint()
        {
            // One assignment updates both the stored setting and the in-memory endpoint, so later
            // API calls use the new server. The empty pair the picker hands back is no choice.
            if (_selectedServerOption.Value == null)
                return;
            GlobalSetting.Instance.BaseEndpoint = _settingsService.UrlBase = _selectedServerOption.Value;
        }

        private async Task Bluetooth()
        {
            await NavigationService.NavigateToAsync<BluetoothViewModel>();
        }

        private void Disconnect()
        {
            _bluetoothScanner.Disconnect();
            // Clearing Device raises the change, so the screen stops showing the device that was
            // just disconnected.
            Device = null;
        }

        private async Task LogoutAsync()
        {
            CrossFirebasePushNotification.Current.UnregisterForPushNotifications();

            IsBusy = true;

            // With both tokens gone, LoggedIn and UserIsLogged report false before the login page
            // appears.
            _settingsService.AuthAccessToken = null;
            _settingsService.AuthRefreshToken = null;
        
            await NavigationService.NavigateToAsync<LoginViewModel>(new LogoutParameter
            {
                Logout = true
            });
            // Runs after the login page is reached, so the back button cannot return to the
            // signed-in pages.
            await NavigationService.RemoveBackStackAsync();

            IsBusy = false;
        }
    }
}
