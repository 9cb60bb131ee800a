/*
 * Starts the Xamarin.Forms app and wires up push notifications. The constructor subscribes to the
 * "general" push topic, attaches three push event handlers and resolves settings through InitApp.
 * OnStart then starts App Center and initializes navigation. A refreshed push token is sent to the
 * notification token service only while an access token is stored. Opening a notification that
 * carries a TaskId either navigates straight to that task or stores the id on the navigation
 * service to be picked up later.
 */
using GarroVia.Core;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Services;
using Plugin.DeviceInfo;
using Plugin.FirebasePushNotification;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;



[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace GarroVia
{
    public partial class App : Application
    {

        private ISettingsService _settingsService;

        public App()
        {
            InitializeComponent();

            //Subscribe to push
            CrossFirebasePushNotification.Current.Subscribe("general");

            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
            CrossFirebasePushNotification.Current.OnNotificationOpened += Current_OnNotificationOpened;
            CrossFirebasePushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;
            // InitApp runs after the handlers are attached, and it is what sets _settingsService,
            // which Current_OnNotificationOpened later reads.
            InitApp();
        }
        private void InitApp()
        {
            _settingsService = ViewModelLocator.Resolve<ISettingsService>();
            // The configured base URL goes into the shared global setting here, before OnStart
            // initializes navigation.
            GlobalSetting.Instance.BaseEndpoint = _settingsService.UrlBase;

            // The update is made only when mocks are off, so the argument passed is always false.
            if(!_settingsService.UseMocks)
                ViewModelLocator.UpdateDependencies(_settingsService.UseMocks);
        }

        private Task InitNavigation()
        {
            var navigationService = ViewModelLocator.Resolve<INavigationService>();
            return navigationService.InitializeAsync();
        }



        protected override async void OnStart()
        {
            base.OnStart();

            AppCenter.Start("android={your-android-app-secret};" +
                  "ios={your-ios-app-secret};",
                  typeof(Analytics), typeof(Crashes));

            // Navigation is initialized only after App Center has been started.
            await InitNavigation();

            base.OnResume();
        }

        protected override void OnSleep()
        {
           
            // Handle when your app sleeps
        }

        void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            UpdateToken(e.Token);
        }

        /// <summary>
        /// If no access token is stored, the refreshed token is dropped rather than kept for later;
        /// otherwise it is sent together with the device id and device name.
        /// </summary>
        private async void UpdateToken(string token)
        {
            var settingsService = ViewModelLocator.Resolve<ISettingsService>();
            var notificationTokenService = ViewModelLocator.Resolve<INotificationTokenService>();

            if (!string.IsNullOrEmpty(settingsService.AuthAccessToken))
            {
                await notificationTokenService.AddOrUpdate(new AddNotificationToken()
                {
                    Token = token,
                    DeviceId = CrossDeviceInfo.Current.Id,
                    DeviceName = CrossDeviceInfo.Current.DeviceName
                }, settingsService.AuthAccessToken);
            }
        }

        void Current_OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {

        }

        void Current_OnNotificationOpened(object source, FirebasePushNotificationResponseEventArgs e)
        {

            // Notifications without a TaskId key get no handling at all.
            if (e.Data.ContainsKey("TaskId"))
            {
                // Parsing the id and navigating both happen inside a main-thread callback, since
                // navigation changes the UI.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var taskId = Guid.Parse(e.Data["TaskId"].ToString());
                    var navigationService = ViewModelLocator.Resolve<INavigationService>();

                    //Navigate to the task
                    if (navigationService.CurrentPageViewModel != null && !string.IsNullOrEmpty(_settingsService.AuthAccessToken))
                    {
                        // Navigation goes through the current page view model's own navigation
                        // service, with the task id as the navigation parameter.
                        await navigationService.CurrentPageViewModel.NavigationService.NavigateToAsync<TaskViewModel>(taskId);
                    }
                    else
                    {
                        // With no current page view model or no sign-in yet, the id is stored instead
                        // of navigating, to be picked up once Main is shown.
                        navigationService.ProcessIdPushed = taskId;
                    }
                });
            }
        }
    }
}
