/*
 * Backs the profile screen, which holds an Orders collection and a logout command. Logout clears
 * the stored access and refresh tokens. It then navigates to LoginViewModel with a LogoutParameter
 * whose Logout is true, which makes that view model build its logout request. Finally the back
 * stack is cleared.
 */
using GarroVia.Core.Models.Orders;
using GarroVia.Core.Models.User;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Core.Views;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class ProfileViewModel : ViewModelBase
    {
        #region Fields
        private readonly ISettingsService _settingsService;
        private ObservableCollection<Order> _orders;
        #endregion

        #region Properties

        public ObservableCollection<Order> Orders
        {
            get => _orders;
            set
            {
                _orders = value;
                RaisePropertyChanged(() => Orders);
            }
        }
        #endregion

        #region Commands

        public ICommand LogoutCommand => new Command(async () => await LogoutAsync());

        #endregion


        #region Constructor

        public ProfileViewModel(
            ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        #endregion

        #region Methods

        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;

            IsBusy = false;
        }

        /// <summary>
        /// The identity token is not cleared here, because LoginViewModel.Logout reads AuthIdToken
        /// to build the logout request.
        /// </summary>
        private async Task LogoutAsync()
        {
            IsBusy = true;

            _settingsService.AuthAccessToken = null;
            _settingsService.AuthRefreshToken = null;

            await NavigationService.NavigateToAsync<LoginViewModel>(new LogoutParameter { Logout = true });
            // Runs after the login page is pushed, so the stack is emptied behind it.
            await NavigationService.RemoveBackStackAsync();

            IsBusy = false;
        }
        #endregion
    }
}
