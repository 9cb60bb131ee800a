/*
 * Collects the fields for a new tyre record and sends it either as a plain tyre add or as an
 * addition to a stocktake. InitializeAsync clears the form and loads the size, make, pattern, site
 * type and site lists in parallel. It can then preselect a site and a stocktake from the
 * navigation data. Every required-field setter calls CanAddCalc, so CanAdd follows the form, and
 * choosing a make or site type filters the pattern or site list from a cached full list. Add
 * parses the numeric text, builds a TyreAddBinding, and picks the service and the next page by
 * whether a stocktake is set.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Helpers;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Size = GarroVia.Core.Models.APIModels.Size;

namespace GarroVia.Core.ViewModels
{
    public class AddTyreViewModel : ViewModelBase
    {
        #region Private members

        /// <summary>
        /// Set only when InitializeAsync receives navigation data; Add reads its Site when it goes
        /// back to the stocktake page.
        /// </summary>
        private AddTyreNavigationParameters _navigationParameters;
        /// <summary>
        /// When not null, Add sends the tyre to the stocktake service instead of the tyre service.
        /// </summary>
        private Stocktake _stocktake;

        private ObservableCollection<Size> _sizes;
        private Size _selectedSize;

        private ObservableCollection<Make> _makes;
        private Make _selectedMake;

        /// <summary>
        /// Full pattern list, sorted by make name then pattern name; Patterns holds only the subset
        /// for the selected make.
        /// </summary>
        private ObservableCollection<Pattern> _originalPatterns;
        private ObservableCollection<Pattern> _patterns;
        private Pattern _selectedPattern;

        private ObservableCollection<SiteType> _siteTypes;
        private SiteType _selectedSiteType;

        /// <summary>
        /// Full site list, sorted by name; Sites holds only the subset whose SiteTypeId matches the
        /// selected site type.
        /// </summary>
        private ObservableCollection<Site> _originalSites;
        private ObservableCollection<Site> _sites;
        private Site _selectedSite;

        private string _serial;

        private DateTime _startDate;

        /// <summary>
        /// Original tread depth as typed text; it must parse as a number for CanAdd to be true.
        /// </summary>
        private string _otd;
        public string _purchasePrice;
        public string _note;

        private bool _canAdd;

        private readonly ISizeService _sizeService;
        private readonly IMakeService _makeService;
        private readonly IPatternService _patternService;
        private readonly ITyreService _tyreService;
        private readonly ISettingsService _settingsService;
        private readonly ISiteTypesService _siteTypesService;
        private readonly ISitesService _sitesService;
        private readonly IStocktakeService _stocktakeService;

        /// <summary>
        /// Set once Add has checked its input and cleared at its end, so a second tap while a save
        /// is still awaiting returns at once.
        /// </summary>
        private bool Saving = false;

        #endregion

        #region Public properties

        public AddTyreNavigationParameters NavigationParameters
        {
            get { return _navigationParameters; }
            set 
            { 
                _navigationParameters = value; 
                RaisePropertyChanged(() => NavigationParameters);
            }
        }

        public Stocktake Stocktake
        {
            get { return _stocktake; }
            set
            {
                _stocktake = value;
                RaisePropertyChanged(() => Stocktake);
            }
        }

        public ObservableCollection<Size> Sizes
        {
            get { return _sizes; }
            set
            {
                _sizes = value;
                RaisePropertyChanged(() => Sizes);
            }
        }

        public Size SelectedSize
        {
            get { return _selectedSize; }
            set
            {
                _selectedSize = value;
                RaisePropertyChanged(() => SelectedSize);
                CanAddCalc();
            }
        }

        public ObservableCollection<Make> Makes
        {
            get { return _makes; }
            set
            {
                _makes = value;
                RaisePropertyChanged(() => Makes);
            }
        }

        public Make SelectedMake
        {
            get { return _selectedMake; }
            set
            {
                _selectedMake = value;
                RaisePropertyChanged(() => SelectedMake);
                CanAddCalc();
                // A new make rebuilds the pattern list and clears the current pattern, so no
                // pattern of another make stays chosen.
                CalcPatterns();
            }
        }


        public ObservableCollection<Pattern> Patterns
        {
            get { return _patterns; }
            set
            {
                _patterns = value;
                RaisePropertyChanged(() => Patterns);
            }
        }

        public Pattern SelectedPattern
        {
            get { return _selectedPattern; }
            set
            {
                _selectedPattern = value;
                RaisePropertyChanged(() => SelectedPattern);
                CanAddCalc();
            }
        }

        public ObservableCollection<SiteType> SiteTypes
        {
            get { return _siteTypes; }
            set
            {
                _siteTypes = value;
                RaisePropertyChanged(() => SiteTypes);
            }
        }

        public SiteType SelectedSiteType
        {
            get { return _selectedSiteType; }
            set
            {
                _selectedSiteType = value;
                RaisePropertyChanged(() => SelectedSiteType);
                CanAddCalc();
                // Setting a site type refilters Sites. Unlike CalcPatterns, CalcSites clears the
                // current site only when it builds an empty list.
                CalcSites();
            }
        }
        public ObservableCollection<Site> Sites
        {
            get { return _sites; }
            set
            {
                _sites = value;
                RaisePropertyChanged(() => Sites);
            }
        }

        public Site SelectedSite
        {
            get { return _selectedSite; }
            set
            {
                _selectedSite = value;
                RaisePropertyChanged(() => SelectedSite);
                CanAddCalc();
            }
        }

        public string Serial
        {
            get { return _serial; }
            set
            {
                _serial = value;
                RaisePropertyChanged(() => Serial);
                CanAddCalc();
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                RaisePropertyChanged(() => StartDate);
                CanAddCalc();
            }
        }

        public string OTD
        {
            get { return _otd; }
            set
            {
                _otd = value;
                RaisePropertyChanged(() => OTD);
                CanAddCalc();
            }
        }

        /// <summary>
        /// There is no CanAddCalc call here because CanAdd does not look at the price. An empty
        /// price is sent as 0.
        /// </summary>
        public string PurchasePrice
        {
            get { return _purchasePrice; }
            set
            {
                _purchasePrice = value;
                RaisePropertyChanged(() => PurchasePrice);
            }
        }

        public string Note
        {
            get { return _note; }
            set
            {
                _note = value;
                RaisePropertyChanged(() => Note);
            }
        }

        public bool CanAdd
        {
            get { return _canAdd; }
            set
            {
                _canAdd = value;
                RaisePropertyChanged(() => CanAdd);
            }
        }

        /// <summary>
        /// Worked out from the current settings on every read; nothing in this class raises a
        /// change notice for it.
        /// </summary>
        public string DepthAbbr
        {
            get
            {
                return LocalizationHelper.GetDepthUnitOfMeassure(_settingsService.Settings.TreadDepth);
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return LocalizationHelper.GetCurrencySymbol(_settingsService.Settings.Currency);
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Expression-bodied, so each read of OnAdd builds a new Command. Add itself does not check
        /// CanAdd.
        /// </summary>
        public ICommand OnAdd => new Command(() => Add());
        #endregion

        public AddTyreViewModel(ISizeService sizeService,
                                IMakeService makeService,
                                IPatternService patternService,
                                ITyreService tyreService,
                                ISettingsService settingsService,
                                ISiteTypesService siteTypesService,
                                ISitesService sitesService,
                                IStocktakeService stocktakeService)
        {
            _sizeService = sizeService;
            _makeService = makeService;
            _patternService = patternService;
            _tyreService = tyreService;
            _settingsService = settingsService;
            _siteTypesService = siteTypesService;
            _sitesService = sitesService;
            _stocktakeService = stocktakeService;
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Stays true until the lists are loaded and any preselection from the navigation data
            // is done.
            IsBusy = true;

            // Serial is reset first, so CanAddCalc, run by each of these setters, stops at the
            // empty serial before it reaches OTD, which may still be null on the first call.
            Serial = "";
            SelectedSize = null;
            // Clearing the make also empties Patterns and clears SelectedPattern through
            // CalcPatterns.
            SelectedMake = null;
            SelectedPattern = null;
            StartDate = DateTime.Now;
            OTD = "";

            // The five loads run concurrently. Each loader skips its request when its list already
            // exists, so a repeated InitializeAsync on the same instance reuses earlier lists. A
            // failed response leaves its list null, so the next call tries again.
            await Task.WhenAll(GetSizes(), GetMakes(), GetPatterns(), GetSites(), GetSiteTypes());
            if (navigationData != null)
            {
                NavigationParameters = (AddTyreNavigationParameters)navigationData;
                // The site type is set after the lists have loaded and before the site. CalcSites
                // needs _originalSites to fill Sites, and with no site list it would clear
                // SelectedSite.
                SelectedSiteType = NavigationParameters.Site.SiteType;
                SelectedSite = NavigationParameters.Site;
                Stocktake = NavigationParameters.Stocktake;
            }
            IsBusy = false;
        }

        private async Task GetSizes()
        {
            if (Sizes == null)
            {
                var response = await _sizeService.GetSizes(_settingsService.AuthAccessToken);
                if (response.IsSuccess)
                {
                    Sizes = new ObservableCollection<Size>(response.Data.OrderBy(x => x.Name));
                }
            }
        }

        private async Task GetMakes()
        {
            if (Makes == null)
            {
                var response = await _makeService.GetMakes(_settingsService.AuthAccessToken);
                if (response.IsSuccess)
                {
                    Makes = new ObservableCollection<Make>(response.Data.OrderBy(x => x.Name));
                }
            }
        }

        private async Task GetPatterns()
        {
            if (_originalPatterns == null)
            {
                var response = await _patternService.GetPatterns(_settingsService.AuthAccessToken);
                if (response.IsSuccess)
                {
                    // Patterns are sorted here by make then name. Filtering by make later keeps
                    // this order, so each make's patterns come out alphabetical.
                    _originalPatterns = new ObservableCollection<Pattern>(response.Data.OrderBy(x => x.Make.Name).ThenBy(x => x.Name));
                }
            }
        }

        private async Task GetSiteTypes()
        {
            if (SiteTypes == null)
            {
                var response = await _siteTypesService.GetSiteTypes(_settingsService.AuthAccessToken);
                if (response.IsSuccess)
                {
                    SiteTypes = new ObservableCollection<SiteType>(response.Data.OrderBy(x => x.Name));
                }
            }
        }

        private async Task GetSites()
        {
            if (_originalSites == null)
            {
                var response = await _sitesService.GetSites(_settingsService.AuthAccessToken, null, null, null, null, null, SortOrders.NameAsc, null);
                if (response.IsSuccess)
                {
                    // The list is sorted by name again locally, whatever order the service
                    // returns.
                    _originalSites = new ObservableCollection<Site>(response.Data.Data.OrderBy(x => x.Name));
                }
            }
        }

        /// <summary>
        /// CanAdd is true only when the serial, size, make, pattern, site and site type are all set
        /// and OTD parses. For example, an empty OTD fails the parse, so CanAdd stays false until a
        /// depth is typed.
        /// </summary>
        private void CanAddCalc()
        {
            // Commas become dots and parsing uses the invariant culture, so "8,5" and "8.5" both
            // give 8.5 in any culture. StartDate is a DateTime, so the null check always passes.
            // OTD must not be null here.
            CanAdd = !string.IsNullOrEmpty(Serial) && !(SelectedSize == null) && !(SelectedMake == null) && !(SelectedPattern == null) && !(StartDate == null) && !(SelectedSite == null) && !(SelectedSiteType == null) && double.TryParse(OTD.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        private void CalcPatterns()
        {
            // No make, or no pattern list loaded, gives an empty list.
            if (SelectedMake == null || _originalPatterns == null)
            {
                Patterns = new ObservableCollection<Pattern>();
                SelectedPattern = null;
            }
            else
            {
                // Matches each pattern's MakeId against the selected make's Id.
                Patterns = new ObservableCollection<Pattern>(_originalPatterns.Where(x => x.MakeId == SelectedMake.Id));
                SelectedPattern = null;
            }
        }

        private void CalcSites()
        {
            // No site type, or no site list loaded, gives an empty list.
            if (SelectedSiteType == null || _originalSites == null)
            {
                Sites = new ObservableCollection<Site>();
                SelectedSite = null;
            }
            else
            {
                Sites = new ObservableCollection<Site>(_originalSites.Where(x => x.SiteTypeId == SelectedSiteType.Id));
            }
        }

        /// <summary>
        /// Runs from the OnAdd command. An input error shows an alert and returns before Saving is
        /// set.
        /// </summary>
        private async void Add()
        {
            if (Saving)
            {
                return;
            }

            double originalTreadDepth = 0;
            // An empty OTD gives a depth of 0. For example, "7,5" becomes "7.5" and gives 7.5,
            // while "1,234.5" becomes "1.234.5", fails the parse and shows the alert.
            if (!string.IsNullOrEmpty(OTD))
            {
                if (double.TryParse(OTD.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double depth))
                {
                    originalTreadDepth = depth;
                }
                else
                {
                    await DialogService.ShowAlertAsync("Invalid original tread depth value", "Invalid OTD", "Close");
                    return;
                }
            }

            // An empty purchase price is sent as 0 and goes through the same comma-to-dot parsing
            // as OTD.
            double purchasePrice = 0;
            if (!string.IsNullOrEmpty(PurchasePrice))
            {
                if (double.TryParse(PurchasePrice.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double cost))
                {
                    purchasePrice = cost;
                }
                else
                {
                    await DialogService.ShowAlertAsync("Invalid purchase cost value", "Invalid Purchase Cost", "Close");
                    return;
                }
            }

            // Set only after both values have parsed, so a validation alert never leaves the flag
            // on.
            Saving = true;

            ShowProgress("Adding...");
            // The Ids come straight from the current selections, so the pattern, size and site
            // must be set when Add runs.
            var tyreBinding = new TyreAddBinding
            {
                IsActive = true,
                OriginalTreadDepth = originalTreadDepth,
                PatternId = SelectedPattern.Id,
                Serial = Serial,
                SizeId = SelectedSize.Id,
                Start = StartDate,
                SiteId = SelectedSite.Id,
                Note = Note,
                PurchaseCost = purchasePrice
            };

            if (Stocktake != null)
            {
                // The JSON round trip copies each property whose JSON name matches one in
                // TyreAddBindingStockTake. Json.NET by default drops names with no match.
                var stocktakeTyreBinding = JsonConvert.DeserializeObject<TyreAddBindingStockTake>(JsonConvert.SerializeObject(tyreBinding));

                var addStocktakeTyreResponse = await _stocktakeService.AddTyre(_settingsService.AuthAccessToken, Stocktake.Id, stocktakeTyreBinding);

                HideProgress();
                if (addStocktakeTyreResponse.IsSuccess)
                {
                    // On success, the stocktake page gets the stocktake returned by the service
                    // and the site from the navigation parameters, with RefreshSite false.
                    await NavigationService.NavigateToAsync<StocktakeViewModel>(new Models.Navigation.StocktakeParamenter()
                    {
                        RefreshSite = false,
                        Site = NavigationParameters.Site,
                        Stocktake = addStocktakeTyreResponse.Data
                    });
                    // This path removes two back-stack entries after navigating, while the plain
                    // tyre path removes one.
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
                else
                {
                    await DialogService.ShowAlertAsync(addStocktakeTyreResponse.Message, "", "Close");
                    // Only a failure message containing this text leads back to the stocktake
                    // page, carrying the stocktake held here. Any other failure leaves the form
                    // open.
                    if (addStocktakeTyreResponse.Message.Contains("Refreshing your stocktake..."))
                    {
                        await NavigationService.NavigateToAsync<StocktakeViewModel>(new Models.Navigation.StocktakeParamenter()
                        {
                            RefreshSite = false,
                            Site = NavigationParameters.Site,
                            Stocktake = Stocktake
                        });
                        await NavigationService.RemoveLastFromBackStackAsync();
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                }

            }
            else
            {

                // The argument order differs from the stocktake call: the binding comes first and
                // the token second.
                var response = await _tyreService.AddTyre(tyreBinding, _settingsService.AuthAccessToken);

                HideProgress();
                if (response.IsSuccess)
                {
                    // The tyre page receives the new tyre's Id from the response.
                    await NavigationService.NavigateToAsync<TyreViewModel>(response.Data.Id);
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
                else
                {
                    await DialogService.ShowAlertAsync(response.Message, "", "Close");
                }

            }
            // Reached after success or a reported failure on either path, so a failed save can be
            // tried again.
            Saving = false;
        }
    }

    /// <summary>
    /// Passed as navigationData to InitializeAsync. Site must be non-null there, since its SiteType
    /// is read at once.
    /// </summary>
    public class AddTyreNavigationParameters
    {
        public Stocktake Stocktake { get; set; }
        public Site Site { get; set; }
    }

}
