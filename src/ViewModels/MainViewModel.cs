/*
 * Serves as the main screen after sign-in. The constructor starts the Bluetooth scanner.
 * InitializeAsync forwards an optional tab index through MessagingCenter and asks the size, make
 * and pattern services for their lists, using the stored access token. The OnAppear command
 * handles a process id left by a push notification: when a token is stored, it opens that task and
 * then clears the id so it is handled only once.
 */
using GarroVia.Core.Models.Navigation;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using GarroVia.Services;
using System.Threading.Tasks;

namespace GarroVia.Core.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        #region Services
        private readonly IBluetoothScanner _bluetoothScanner;
        private readonly ISettingsService _settingsService;
        private readonly ISizeService _sizeService;
        private readonly IMakeService _makeService;
        private readonly IPatternService _patternService;
        #endregion

        #region Commands
        public ICommand SettingsCommand => new Command(async () => await SettingsAsync());
        #endregion

        public ICommand OnAppear => new Command(async () => await CheckPushParameters());

        #region Constructor

        public MainViewModel(
            IBluetoothScanner bluetoothScanner,
            ISettingsService settingsService,
            ISizeService sizeService,
            IMakeService makeService,
            IPatternService patternService)
        {
            _bluetoothScanner = bluetoothScanner;
            _settingsService = settingsService;
            _sizeService = sizeService;
            _makeService = makeService;
            _patternService = patternService;

            // Scanning starts as soon as the view model is constructed, before any InitializeAsync
            // call.
            _bluetoothScanner.Run();
        }

        #endregion

        #region Overrides
        public override Task InitializeAsync(object navigationData)
        {
            IsBusy = true;

            if (navigationData is TabParameter tab)
            {
                var tabSelected = tab.TabIndex;
                // Subscribers to "ChangeTab" with MainViewModel as the sender receive the tab
                // index as the message argument.
                MessagingCenter.Send(this, "ChangeTab", tabSelected);
            }

            //Preload static lists
            _sizeService.GetSizes(_settingsService.AuthAccessToken);

            _makeService.GetMakes(_settingsService.AuthAccessToken);

            _patternService.GetPatterns(_settingsService.AuthAccessToken);

            return base.InitializeAsync(navigationData);
        }

        #endregion

        #region Methods

        private async Task SettingsAsync()
        {
            await NavigationService.NavigateToAsync<SettingsViewModel>();
        }

        /// <summary>
        /// Both conditions must hold: a pushed process id and a non-empty access token. Example: a
        /// push arrives while signed out, and the id stays pending until this runs again after
        /// sign-in.
        /// </summary>
        private async Task CheckPushParameters()
        {
            if ((NavigationService.ProcessIdPushed != null) &&
                    (!String.IsNullOrEmpty(_settingsService.AuthAccessToken)))
            {
                await NavigationService.NavigateToAsync<TaskViewModel>(NavigationService.ProcessIdPushed);

                // Cleared after navigating, so a later appearance of the page does not open the
                // same task again.
                NavigationService.ProcessIdPushed = null;
            }
        }

        #endregion
    }
}
