/*
 * Shows one site and its stocktakes, and decides which stocktake actions the user may take.
 * InitializeAsync receives the site id and starts three unawaited loads: the site, its active
 * stocktake and its latest stocktake. Each load sets properties whose setters call
 * CalculateLoading and CalculateActions. So IsBusy stays true until the site is present and both
 * stocktake loads have ended, and the continue and create buttons follow the active stocktake and
 * the user's permissions. The commands open the active or last stocktake, or create a new one
 * after the user confirms, by passing the site and the stocktake to the stocktake page.
 */
using Acr.UserDialogs;
using FFImageLoading;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using GarroVia.Core.Models.Navigation;

namespace GarroVia.Core.ViewModels
{
    public class SiteViewModel : ViewModelBase
    {
        #region Variables

        private Site _site;
        /// <summary>
        /// Taken from the navigation data. Refresh, creation and every service call use it.
        /// </summary>
        private int _siteId;
        private Stocktake _activeStocktake;
        private Stocktake _lastStocktake;
        private bool _loadingActiveStockTake;
        private bool _loadingLastStockTake;

        private bool _canCreateStocktake;
        private bool _canContinueStocktake;

        private readonly ISitesService _sitesService;
        private readonly IStocktakeService _stocktakeService;

        private readonly ISettingsService _settingsService;

        #endregion

        #region Getters & Setters

        public Site Site
        {
            get => _site;
            set
            {
                _site = value;
                RaisePropertyChanged(() => Site);
                // A null Site counts as still loading, so setting it recomputes IsBusy.
                CalculateLoading();
            }
        }

        public int SiteId
        {
            get => _siteId;
            set
            {
                _siteId = value;
                RaisePropertyChanged(() => SiteId);
            }
        }

        public Stocktake ActiveStocktake
        {
            get => _activeStocktake;
            set
            {
                _activeStocktake = value;
                RaisePropertyChanged(() => ActiveStocktake);
                // Whether an active stocktake exists decides between continue and create, so each
                // change recomputes both.
                CalculateActions();
            }
        }

        public Stocktake LastStocktake
        {
            get => _lastStocktake;
            set
            {
                _lastStocktake = value;
                RaisePropertyChanged(() => LastStocktake);
            }
        }

        public bool LoadingActiveStockTake
        {
            get => _loadingActiveStockTake;
            set
            {
                _loadingActiveStockTake = value;
                RaisePropertyChanged(() => LoadingActiveStockTake);
                // While this flag is true, both actions stay off. Each change recomputes them and
                // IsBusy.
                CalculateActions();
                CalculateLoading();
            }
        }

        public bool LoadingLastStockTake
        {
            get => _loadingLastStockTake;
            set
            {
                _loadingLastStockTake = value;
                RaisePropertyChanged(() => LoadingLastStockTake);
                CalculateLoading();
            }
        }

        public bool CanCreateStocktake
        {
            get => _canCreateStocktake;
            set
            {
                _canCreateStocktake = value;
                RaisePropertyChanged(() => CanCreateStocktake);
            }
        }

        public bool CanContinueStocktake
        {
            get => _canContinueStocktake;
            set
            {
                _canContinueStocktake = value;
                RaisePropertyChanged(() => CanContinueStocktake);
            }
        }

        #endregion

        #region Commands

        public ICommand OnOpenActiveStockTake => new Command(async () =>
        {
            await NavigationService.NavigateToAsync<StocktakeViewModel>(new StocktakeParamenter
            {
                Site = Site,
                Stocktake = ActiveStocktake
            });
        });

        public ICommand OnOpenLastStockTake => new Command(async () =>
        {
            await NavigationService.NavigateToAsync<StocktakeViewModel>(new StocktakeParamenter
            {
                Site = Site,
                Stocktake = LastStocktake
            });
        });

        public ICommand OnStartNewStockTake => new Command(() =>
        {
            StartNewStocktake();
        });

        #endregion

        public SiteViewModel(ISitesService sitesService,
            ISettingsService settingsService,
            IStocktakeService stocktakeService)
        {
            _sitesService = sitesService;
            _settingsService = settingsService;
            _stocktakeService = stocktakeService;
        }

        #region Commands

        public ICommand OnRefresh => new Command(async () =>
        {
            await InitializeAsync(SiteId);
        });

        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            // Clearing Site keeps CalculateLoading reporting busy until GetSite stores the new
            // site, even if both stocktake loads finish first.
            Site = null;
            CanCreateStocktake = false;
            // The navigation data must be a boxed int, such as the SiteId that OnRefresh passes.
            // Any other type makes this cast throw.
            SiteId = (int)navigationData;
            // These three loads are async void and are not awaited, so InitializeAsync returns
            // once they have started. They may finish in any order, and the setters recompute the
            // page state as each one finishes.
            GetSite();
            GetActiveStocktake();
            GetLatestStocktake();
        }

        private async void StartNewStocktake()
        {
            // Nothing is created unless the user confirms. The loading overlay covers only the
            // service call.
            if (await UserDialogs.Instance.ConfirmAsync("Are you sure you want to start a new stocktake?", "New stocktake"))
            {
                UserDialogs.Instance.ShowLoading("Creating Stocktake");
                var response = await _stocktakeService.Add(_settingsService.AuthAccessToken, SiteId);
                UserDialogs.Instance.HideLoading();
                if (response.IsSuccess)
                {
                    // Setting ActiveStocktake turns continue on and create off through
                    // CalculateActions before the new stocktake opens.
                    ActiveStocktake = response.Data;
                    await NavigationService.NavigateToAsync<StocktakeViewModel>(new StocktakeParamenter
                    {
                        Site = Site,
                        Stocktake = response.Data
                    });
                }
                else
                {
                    await DialogService.ShowAlertAsync(response.Message, "Could not create stocktake", "Ok");
                }
            }
        }

        #endregion

        private async void GetSite()
        {
            var response = await _sitesService.GetSite(_settingsService.AuthAccessToken, SiteId);
            if (response.IsSuccess)
            {
                Site = response.Data;
            }
            else
            {
                // On failure Site stays null, so IsBusy stays true until a refresh loads the site.
                await DialogService.ShowAlertAsync(response.Message, "Could not load site", "Ok");
            }
        }

        private async void GetActiveStocktake()
        {
            // Resetting before the flag means buttons stay off while loading. A failed request
            // leaves no active stocktake and create off, as one may still be open.
            ActiveStocktake = null;
            LoadingActiveStockTake = true;
            var response = await _stocktakeService.GetActive(_settingsService.AuthAccessToken, SiteId);
            if (response.IsSuccess)
            {
                ActiveStocktake = response.Data;
            }
            // Clearing the flag runs CalculateActions. After a failure ActiveStocktake is null, so
            // that run can enable create, which is why the check below comes after it.
            LoadingActiveStockTake = false;
            if (!response.IsSuccess)
            {
                CanCreateStocktake = false;
            }
        }

        private async void GetLatestStocktake()
        {
            LastStocktake = null;
            LoadingLastStockTake = true;
            var response = await _stocktakeService.GetLatest(_settingsService.AuthAccessToken, SiteId);
            if (response.IsSuccess)
            {
                LastStocktake = response.Data;
            }
            // A failed request leaves LastStocktake null and shows no alert.
            LoadingLastStockTake = false;
        }

        private void CalculateActions()
        {
            CanContinueStocktake = !LoadingActiveStockTake && ActiveStocktake != null;
            // Either permission allows creation. Example: loading finished, no active stocktake,
            // and only sites.manage held gives CanCreateStocktake true and CanContinueStocktake
            // false. With an active stocktake the two values swap.
            CanCreateStocktake = !LoadingActiveStockTake && ActiveStocktake == null && (CanCreateStockTakes || CanManageSites);
        }

        private void CalculateLoading()
        {
            // Example: the site loaded and the active stocktake finished, but the latest is still
            // loading, so IsBusy stays true.
            IsBusy = LoadingActiveStockTake || LoadingLastStockTake || Site == null;
        }

        /// <summary>
        /// Both permissions are checked on every read, so CalculateActions sees the settings
        /// service's current values.
        /// </summary>
        public bool CanCreateStockTakes => _settingsService.HasPermission("sites.stocktake.create");
        public bool CanManageSites => _settingsService.HasPermission("sites.manage");
    }
}
