/*
 * Drives the login screen through a scripted terminal and checks the results against the shared
 * in-memory store in AppSession.Store. Each test starts its own session. Where an action must
 * leave no trace, the test counts the store's tokens or notification entries before and after,
 * rather than only reading the screen.
 */
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels;
using Xunit;

namespace GarroVia.Tests
{
    public class LoginTests
    {
        [Fact]
        public void SignInWithEmptyFieldsShowsBothMessagesAndSendsNothing()
        {
            var terminal = AppSession.Start();
            // The token count is taken before the tap. The closing equality then proves that an
            // empty form never reached sign-in, since a sign-in would add a token to the store.
            var tokens = AppSession.Store.AccessTokens.Count;

            var output = terminal.Run("tap Sign in");

            var screen = terminal.Show();
            Assert.Contains("A username is required.", screen);
            Assert.Contains("A password is required.", screen);
            Assert.DoesNotContain("[alert]", output);
            Assert.Equal(tokens, AppSession.Store.AccessTokens.Count);
        }

        [Fact]
        public void SignInWithWrongPasswordShowsTheServersError()
        {
            var terminal = AppSession.Start();

            // The server's error is read from the output of these commands, not from Show. The
            // login view model must still be bound afterwards, which shows that the failed sign-in
            // did not navigate away.
            var output = terminal.Run("type \"User name\" admin", "type Password wrong", "tap Sign in", "");

            Assert.Contains("Invalid: Invalid username or password.", output);
            Assert.IsType<LoginViewModel>(terminal.CurrentPage.BindingContext);
        }

        [Fact]
        public void SignInStoresTokensDecodesTheIdTokenAndOpensMain()
        {
            // Passing credentials to Start signs in as part of starting. The assertions below read
            // what sign-in left in SettingsService.Instance: an access token the store issued,
            // plus the currency, permission and full name of the signed-in account.
            var terminal = AppSession.Start("admin", "admin123");

            var settings = SettingsService.Instance;
            Assert.True(AppSession.Store.AccessTokens.ContainsKey(settings.AuthAccessToken));
            Assert.Equal("ZAR", settings.Settings.Currency);
            Assert.True(settings.HasPermission("tyres.manage"));
            Assert.Equal("Anele Dlamini", settings.ProfileSettings.FullName);
            // A single-entry navigation stack shows that Main replaced the login page rather than
            // being pushed on top of it.
            Assert.IsType<MainViewModel>(terminal.CurrentPage.Parent.BindingContext);
            Assert.Single(terminal.App.MainPage.Navigation.NavigationStack);
        }
    
        [Fact]
        public void ATokenRefreshWhileSignedInPostsTheDevicesToken()
        {
            var terminal = AppSession.SignedIn();

            terminal.Run("token refreshed-token");

            // The match needs both the new token and this device's id from the DeviceInfo plugin,
            // so a post that lacks either one fails.
            Assert.Contains(AppSession.Store.NotificationTokens, n => n.Token == "refreshed-token" && n.DeviceId == Plugin.DeviceInfo.CrossDeviceInfo.Current.Id);
        }
    }
}
