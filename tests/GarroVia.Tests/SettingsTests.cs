/*
 * Drives the settings, device pairing, logout, contact and register screens, and checks their
 * effects beyond the screen. These are the endpoint in GlobalSetting, the tokens in
 * SettingsService, push registration, the Bluetooth scanner's device, the store's contacts, and
 * the commands sent to the host. AppSession.Restart checks that the chosen endpoint and the
 * signed-out state survive a new start.
 */
using GarroVia.Core;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;

namespace GarroVia.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Login must be bound and be the only page on the stack, so there is nothing to go back
        /// to.
        /// </summary>
        static void OnLoginAlone(Host.Terminal terminal)
        {
            Assert.IsType<LoginViewModel>(terminal.CurrentPage.BindingContext);
            Assert.Single(terminal.App.MainPage.Navigation.NavigationStack);
        }

        [Fact]
        public void FiveTapsOnTheVersionShowTheServersAndTheChosenOneIsKeptAfterARestart()
        {
            var terminal = AppSession.Start();
            // Four taps are one short of five, so the endpoint picker stays hidden. The endpoint
            // is still the API base with its trailing slash trimmed.
            terminal.Run("tap Settings", "tap Version", "tap Version", "tap Version", "tap Version");
            Assert.Equal(AppSession.ApiBase.TrimEnd('/'), GlobalSetting.Instance.BaseEndpoint);
            Assert.Contains("Version 1.9.8.2", terminal.Show());
            Assert.DoesNotContain("picker Endpoint", terminal.Show());

            // The fifth tap shows the picker, and picking Development changes GlobalSetting at
            // once, before any restart.
            terminal.Run("tap Version", "pick Endpoint Development");
            Assert.Equal("https://dev.stockapp.example", GlobalSetting.Instance.BaseEndpoint);

            terminal = AppSession.Restart();
            Assert.Equal("https://dev.stockapp.example", GlobalSetting.Instance.BaseEndpoint);
            // After the restart, five taps show the picker with Development already selected.
            terminal.Run("tap Settings", "tap Version", "tap Version", "tap Version", "tap Version", "tap Version");
            Assert.Contains("picker Endpoint: Development", terminal.Show());
        }

        [Fact]
        public void AddDeviceConnectsReturnsToSettingsAndDisconnects()
        {
            var terminal = AppSession.Start();
            terminal.Run("tap Settings", "tap Add Device");
            Assert.Contains("TreadGauge 1", terminal.Show());

            // Choosing the offline device reports a failed connection and leaves the Bluetooth
            // page bound.
            Assert.Contains("Device: Failed to connect", terminal.Run("select Offline", ""));
            Assert.IsType<BluetoothViewModel>(terminal.CurrentPage.BindingContext);

            terminal.Run("select TreadGauge 2");
            // A successful connection returns to settings. Two pages on the stack mean the device
            // page was removed rather than kept underneath.
            Assert.IsType<SettingsViewModel>(terminal.CurrentPage.BindingContext);
            Assert.Equal(2, terminal.App.MainPage.Navigation.NavigationStack.Count);
            Assert.Contains("TreadGauge 2", terminal.Show());

            // Closing the device clears the scanner's current device, and the settings page offers
            // Add Device again.
            terminal.Run("tap {close}");
            Assert.Contains("[Add Device]", terminal.Show());
            Assert.Null(ViewModelLocator.Resolve<Core.Services.Bluetooth.IBluetoothScanner>().CurrentDevice);
        }

        [Fact]
        public void LogOutClearsTokensUnregistersPushAndOpensLoginNowAndAtTheNextStart()
        {
            var terminal = AppSession.SignedIn();
            // Registration is confirmed first, so the false value after logout proves that logout
            // unregistered push.
            Assert.True(CrossFirebasePushNotification.Current.IsRegistered);

            terminal.Run("tap {settings}", "tap LOG OUT");

            OnLoginAlone(terminal);
            Assert.True(string.IsNullOrEmpty(SettingsService.Instance.AuthAccessToken));
            Assert.True(string.IsNullOrEmpty(SettingsService.Instance.AuthRefreshToken));
            Assert.False(CrossFirebasePushNotification.Current.IsRegistered);
            // The restart must still open login alone, because logout cleared the stored tokens as
            // well as changing the page.
            OnLoginAlone(AppSession.Restart());
        }

        [Fact]
        public void ContactUsShowsEachMessageRejectsABadEmailAndPostsACompleteForm()
        {
            var terminal = AppSession.Start();
            var contacts = AppSession.Store.Contacts.Count;
            // Submitting the empty form must show all seven required-field messages at once.
            terminal.Run("tap Contact us", "tap Submit");
            foreach (var message in new[] { "A first name is required.", "A last name is required.", "An email is required.",
                "A contact number is required.", "A company name is required.", "An address is required.", "A number of vehicles selection is required." })
                Assert.Contains(message, terminal.Show());

            terminal.Run("type First name Lindiwe", "type Last name Khumalo", "type Email lindiwe-at-karoo", "type \"Contact number\" 021 555 0199",
                "type Company Karoo Haulage", "type Address 1 Main Rd", "type \"Number of vehicles\" 12", "tap Submit");
            // The email has no valid form. An unchanged contact count shows that nothing was
            // posted.
            Assert.Contains("Invalid email account.", terminal.Show());
            Assert.Equal(contacts, AppSession.Store.Contacts.Count);

            // With the email corrected, the success alert appears in the run output and the
            // terminal returns to login. The new contact sits at the old count's index, so it was
            // appended.
            Assert.Contains("Success: Your request has been submitted", terminal.Run("type Email lindiwe@karoo.example", "tap Submit", ""));
            OnLoginAlone(terminal);
            Assert.Contains("lindiwe@karoo.example", AppSession.Store.Contacts[contacts].ToJsonString());
        }

        [Fact]
        public void RegisterOpensTheRegisterAddressThroughTheHost()
        {
            var terminal = AppSession.Start();

            // Register does not navigate inside the app. It asks the host to open the trimmed API
            // base followed by /Account/Register.
            Assert.Contains($"open {AppSession.ApiBase.TrimEnd('/')}/Account/Register", terminal.Run("tap Register"));
        }
    }
}
