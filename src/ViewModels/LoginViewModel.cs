/*
 * Drives the sign-in screen: two validated text fields, commands bound from the view, and a
 * sign-in path that either fakes success when mocks are on or sends the credentials to the
 * identity service. On success the tokens are written to the settings service, push registration
 * is redone, and navigation moves to MainViewModel before the last back-stack entry is removed.
 * InitializeAsync reacts to a LogoutParameter by building a logout request URL into LoginUrl.
 * NavigateAsync handles URLs reported by the view: the logout callback clears stored tokens, and
 * an identity callback has its authorization code exchanged for tokens. The constructor must set
 * the services before InvalidateMock reads UseMocks from settings.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.Token;
using GarroVia.Core.Models.User;
using GarroVia.Core.Services.Identity;
using GarroVia.Core.Services.OpenUrl;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Validations;
using GarroVia.Core.ViewModels.Base;
using Plugin.FirebasePushNotification;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        #region Bindings

        /// <summary>
        /// Created in the constructor and given its non-empty rule by AddValidations; replacing the
        /// whole object through the setter would drop that rule.
        /// </summary>
        private ValidatableObject<string> _userName;
        public ValidatableObject<string> UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        private ValidatableObject<string> _password;
        public ValidatableObject<string> Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// Copied from the settings flag UseMocks by InvalidateMock; SignInAsync reads it to choose
        /// between the fake and the real sign-in path.
        /// </summary>
        private bool _isMock;
        public bool IsMock
        {
            get => _isMock;
            set
            {
                _isMock = value;
                RaisePropertyChanged(() => IsMock);
            }
        }

        /// <summary>
        /// Written only by MockSignInAsync: reset to true at the start of each fake attempt and set
        /// to false when validation fails.
        /// </summary>
        private bool _isValid;
        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                RaisePropertyChanged(() => IsValid);
            }
        }

        /// <summary>
        /// Set to false only when the identity logout callback reaches NavigateAsync.
        /// </summary>
        private bool _isLogin;
        public bool IsLogin
        {
            get => _isLogin;
            set
            {
                _isLogin = value;
                RaisePropertyChanged(() => IsLogin);
            }
        }

        /// <summary>
        /// Written only by Logout, and only with a non-empty logout request string.
        /// </summary>
        private string _authUrl;
        public string LoginUrl
        {
            get => _authUrl;
            set
            {
                _authUrl = value;
                RaisePropertyChanged(() => LoginUrl);
            }
        }
        #endregion

        #region Services

        private ISettingsService _settingsService;
        private IOpenUrlService _openUrlService;
        private IIdentityService _identityService;

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: the settings service must be assigned before InvalidateMock reads it, and
        /// both validatable objects must exist before AddValidations adds rules to them.
        /// </summary>
        public LoginViewModel(
            ISettingsService settingsService,
            IOpenUrlService openUrlService,
            IIdentityService identityService)
        {
            _settingsService = settingsService;
            _openUrlService = openUrlService;
            _identityService = identityService;

            _userName = new ValidatableObject<string>();
            _password = new ValidatableObject<string>();

            InvalidateMock();

            AddValidations();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new Command instance.
        /// </summary>
        public ICommand SignInCommand => new Command(async () => await SignInAsync());

        public ICommand RegisterCommand => new Command(Register);

        /// <summary>
        /// Receives the URL string the view reports, which NavigateAsync matches against the logout
        /// and identity callbacks.
        /// </summary>
        public ICommand NavigateCommand => new Command<string>(async (url) => await NavigateAsync(url));

        public ICommand SettingsCommand => new Command(async () => await SettingsAsync());

        public ICommand ValidateUserNameCommand => new Command(() => ValidateUserName());

        public ICommand ValidatePasswordCommand => new Command(() => ValidatePassword());

        public ICommand OnContact => new Command(() => Contact());

        #endregion

        #region Methods

        /// <summary>
        /// Logout runs only when the navigation data is a LogoutParameter with Logout set to true,
        /// as ProfileViewModel sends after clearing tokens; any other data passes straight to the
        /// base.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            if (navigationData is LogoutParameter log)
            {
                if (log.Logout)
                    Logout();
            }

            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// Runs the same field validation as the real path but makes no network call: after a short
        /// delay the attempt counts as authenticated, and the fixed token from GlobalSetting is
        /// stored as the access token.
        /// </summary>
        private async Task MockSignInAsync()
        {
            IsBusy = true;

            IsValid = true;

            var valid = Validate();

            bool isAuthenticated = false;

            if (valid)
            {
                try
                {
                    await Task.Delay(10);

                    isAuthenticated = true;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                IsValid = false;
            }

            if (isAuthenticated)
            {
                _settingsService.AuthAccessToken = GlobalSetting.Instance.AuthToken;

                // The main page is pushed first, then the last back-stack entry is removed.
                await NavigationService.NavigateToAsync<MainViewModel>();
                await NavigationService.RemoveLastFromBackStackAsync();
            }

            IsBusy = false;
        }

        /// <summary>
        /// When validation fails, nothing else happens besides the validation messages on the
        /// fields; busy state and progress are shown only once both fields pass.
        /// </summary>
        private async Task SignInAsync()
        {
            if (IsMock)
            {
                await MockSignInAsync();
            }
            else
            {
                if (Validate())
                {
                    IsBusy = true;

                    ShowProgress("Loading...");

                    // The outcome depends on three things: IsSuccess, then whether an access token
                    // came back, then the message text.
                    ResponseObject<OpenIdConnectResponse> response = await _identityService.AuthorizationRequest(UserName.Value, Password.Value);

                    // Example: a successful response with an empty access_token and a Message
                    // containing "interaction_required" shows the activation alert, while any
                    // other empty-token response shows the server's error_description.
                    if (response.IsSuccess)
                    {
                        if (!string.IsNullOrEmpty(response.Data.access_token))
                        {
                            // All three tokens are stored before navigating, because
                            // MainViewModel.InitializeAsync reads AuthAccessToken to preload its
                            // lists.
                            _settingsService.AuthRefreshToken = response.Data.refresh_token;
                            _settingsService.AuthAccessToken = response.Data.access_token;
                            _settingsService.AuthIdToken = response.Data.id_token;

                            SetupFirebase();

                            await NavigationService.NavigateToAsync<MainViewModel>();
                            await NavigationService.RemoveLastFromBackStackAsync();
                        }
                        else if (response.Message.Contains("interaction_required"))
                        {
                            await DialogService.ShowAlertAsync("This account has not yet been activated. Please visit our portal to complete the activation process.", "Activation Required", "Close");
                        }
                        else
                        {
                            await DialogService.ShowAlertAsync(response.Data.error_description, "Invalid", "Close");
                        }
                    }
                    else
                    {
                        // Reached when IsSuccess is false, whatever the cause.
                        await DialogService.ShowAlertAsync("Please wait a few minutes and try again.", "Service unavailable", "Close");
                    }

                    // Every outcome of a validated attempt ends here, so progress and busy state
                    // are cleared after each alert as well as after navigation.
                    HideProgress();

                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Unregisters and then registers again with the push plugin after each real sign-in.
        /// </summary>
        private async void SetupFirebase()
        {
            CrossFirebasePushNotification.Current.UnregisterForPushNotifications();

            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
        }

        private void Register()
        {
            // Opens the registration website address held in GlobalSetting through the open-URL
            // service.
            _openUrlService.OpenUrl(GlobalSetting.Instance.RegisterWebsite);
        }

        /// <summary>
        /// Builds the logout request from the stored identity token. In real mode the tokens stay
        /// in settings here and are cleared only when the logout callback reaches NavigateAsync.
        /// UseFakeLocation is reset on every logout.
        /// </summary>
        private void Logout()
        {
            string identityToken = _settingsService.AuthIdToken;
            var logoutRequest = _identityService.CreateLogoutRequest(identityToken);

            if (!string.IsNullOrEmpty(logoutRequest))
            {
                LoginUrl = logoutRequest;
            }

            //Clean Fields If Mock Is On            
            if (_settingsService.UseMocks)
            {
                _settingsService.AuthAccessToken = string.Empty;
                _settingsService.AuthIdToken = string.Empty;
            }

            _settingsService.UseFakeLocation = false;
        }

        private async Task NavigateAsync(string url)
        {
            // The URL is decoded before it is compared, but AuthorizeResponse below is given the
            // raw url.
            var decodedURl = WebUtility.UrlDecode(url);

            //The user clicked on Logout from Identity
            if (decodedURl.Equals(GlobalSetting.Instance.LogoutCallback))
            {
                _settingsService.AuthAccessToken = string.Empty;
                _settingsService.AuthIdToken = string.Empty;

                IsLogin = false;

                await _identityService.AuthorizationRequest(UserName.Value, Password.Value);
            }
            //Login with Identity
            else if (decodedURl.Contains(GlobalSetting.Instance.IdentityCallback))
            {
                // IdentityModel's AuthorizeResponse parses the callback URL into its parameters,
                // such as the code and the identity token.
                var authResponse = new IdentityModel.Client.AuthorizeResponse(url);

                //Success
                if (!string.IsNullOrWhiteSpace(authResponse.Code))
                {
                    // The authorization code is exchanged for tokens. If no access token comes
                    // back, nothing is stored and the screen stays where it is.
                    var tokenResponse = await _identityService.GetTokenAsync(authResponse.Code);

                    var accessToken = tokenResponse.AccessToken;

                    if (!string.IsNullOrWhiteSpace(accessToken))
                    {
                        _settingsService.AuthAccessToken = accessToken;
                        // The identity token comes from the authorize response, not from the token
                        // response.
                        _settingsService.AuthIdToken = authResponse.IdentityToken;

                        await NavigationService.NavigateToAsync<MainViewModel>();
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                }
            }
        }

        private async Task SettingsAsync()
        {
            await NavigationService.NavigateToAsync<SettingsViewModel>();
        }

        #endregion

        #region Validations

        /// <summary>
        /// Both validators are run into locals before the &amp;&amp; so that both fields get their
        /// messages; with a &amp;&amp; inside the call, an invalid username would skip the password
        /// check.
        /// </summary>
        private bool Validate()
        {
            bool isValidUser = ValidateUserName();

            bool isValidPassword = ValidatePassword();

            return isValidUser && isValidPassword;
        }

        private bool ValidateUserName()
        {
            return _userName.Validate();
        }

        private bool ValidatePassword()
        {
            return _password.Validate();
        }

        /// <summary>
        /// One non-empty rule per field; a value that is null or empty fails with the given
        /// message.
        /// </summary>
        private void AddValidations()
        {
            _userName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "A username is required." });
            _password.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "A password is required." });
        }

        /// <summary>
        /// Public so the flag can be re-read from settings later; the constructor calls it once.
        /// </summary>
        public void InvalidateMock()
        {
            IsMock = _settingsService.UseMocks;
        }

        public async void Contact()
        {
            await NavigationService.NavigateToAsync<ContactViewModel>();
        }

        #endregion
    }
}
