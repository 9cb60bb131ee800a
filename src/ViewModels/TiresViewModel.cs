/*
 * Backs a paged, filterable tyre list. The constructor builds the fixed dropdown options and picks
 * their defaults, and InitializeAsync fetches the first page before loading the lookup lists in
 * parallel. Only after both steps does it set initialized, which lets filter changes start
 * requests. Each filter setter and the search and refresh commands call Reload, which clears
 * DisplayTyres and fetches page one through GetTyres, while LoadNext appends later pages. Both
 * paths share page, pageResult and cts, and each GetTyres cancels any earlier request so that only
 * the newest request clears IsBusy.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Size = GarroVia.Core.Models.APIModels.Size;

namespace GarroVia.Core.ViewModels
{
    public class TiresViewModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<Make> _makes;
        private Make _selectedMake;

        private ObservableCollection<Size> _sizes;
        private ObservableCollection<Site> _sites;
        private Site _selectedSite;
        private Size _selectedSize;

        private ObservableCollection<Pattern> _patterns;
        private Pattern _selectedPattern;

        private ObservableCollection<VehicleOverview> _vehicles;
        private VehicleOverview _selectedVehicle;

        private ObservableCollection<KeyValuePair<string, bool?>> _activeOptions;
        private KeyValuePair<string, bool?> _selectedActiveOption;

        private ObservableCollection<KeyValuePair<string, LocationTypeFilter?>> _locationOptions;
        private KeyValuePair<string, LocationTypeFilter?> _selectedLocationOption;

        private ObservableCollection<TyreOverview> _displayTyres;
        private ObservableCollection<KeyValuePair<string, bool?>> _inspectedOptions;
        private KeyValuePair<string, bool?> _selectedInspectionOption;

        private bool _toggled;
        private string _searchText;
        private bool _isPaging;
        /// <summary>
        /// Last successful response. LoadNext reads its Total, Page and PageCount to decide whether
        /// more rows exist.
        /// </summary>
        private PagedResult<TyreOverview> pageResult;

        #endregion Fields

        #region Properties

        public ObservableCollection<Make> Makes
        {
            get { return _makes; }
            set { _makes = value; RaisePropertyChanged(() => Makes); }
        }

        /// <summary>
        /// Each selection setter below raises its change and then calls Reload, so any filter
        /// change restarts the list from page one; before initialization Reload does nothing.
        /// </summary>
        public Make SelectedMake
        {
            get { return _selectedMake; }
            set
            {
                _selectedMake = value;
                RaisePropertyChanged(() => SelectedMake);
                Reload();
            }
        }

        public ObservableCollection<Size> Sizes
        {
            get { return _sizes; }
            set { _sizes = value; RaisePropertyChanged(() => Sizes); }
        }

        public ObservableCollection<Site> Sites
        {
            get { return _sites; }
            set { _sites = value; RaisePropertyChanged(() => Sites); }
        }

        public Site SelectedSite
        {
            get { return _selectedSite; }
            set
            {
                _selectedSite = value;
                RaisePropertyChanged(() => SelectedSite);
                Reload();
            }
        }

        public Size SelectedSize
        {
            get { return _selectedSize; }
            set
            {
                _selectedSize = value;
                RaisePropertyChanged(() => SelectedSize);
                Reload();
            }
        }

        public ObservableCollection<Pattern> Patterns
        {
            get { return _patterns; }
            set { _patterns = value; RaisePropertyChanged(() => Patterns); }
        }

        public Pattern SelectedPattern
        {
            get { return _selectedPattern; }
            set
            {
                _selectedPattern = value;
                RaisePropertyChanged(() => SelectedPattern);
                Reload();
            }
        }

        public ObservableCollection<VehicleOverview> Vehicles
        {
            get { return _vehicles; }
            set { _vehicles = value; RaisePropertyChanged(() => Vehicles); }
        }

        public VehicleOverview SelectedVehicle
        {
            get { return _selectedVehicle; }
            set
            {
                _selectedVehicle = value;
                RaisePropertyChanged(() => SelectedVehicle);
                Reload();
            }
        }

        public ObservableCollection<KeyValuePair<string, bool?>> ActiveOptions
        {
            get { return _activeOptions; }
            set { _activeOptions = value; RaisePropertyChanged(() => ActiveOptions); }
        }

        public KeyValuePair<string, bool?> SelectedActiveOption
        {
            get { return _selectedActiveOption; }
            set
            {
                _selectedActiveOption = value;
                RaisePropertyChanged(() => SelectedActiveOption);
                Reload();
            }
        }

        public ObservableCollection<KeyValuePair<string, LocationTypeFilter?>> LocationOptions
        {
            get { return _locationOptions; }
            set { _locationOptions = value; RaisePropertyChanged(() => LocationOptions); }
        }

        public KeyValuePair<string, LocationTypeFilter?> SelectedLocationOption
        {
            get { return _selectedLocationOption; }
            set
            {
                _selectedLocationOption = value;
                RaisePropertyChanged(() => SelectedLocationOption);
                Reload();
            }
        }

        /// <summary>
        /// Replaced with a new collection by SetFilter and appended to by GetTyres.
        /// </summary>
        public ObservableCollection<TyreOverview> DisplayTyres
        {
            get { return _displayTyres; }
            set
            {
                _displayTyres = value;
                RaisePropertyChanged(() => DisplayTyres);
            }
        }

        public ObservableCollection<KeyValuePair<string, bool?>> InspectedOptions
        {
            get { return _inspectedOptions; }
            set
            {
                _inspectedOptions = value;
                RaisePropertyChanged(() => InspectedOptions);
            }
        }

        public KeyValuePair<string, bool?> SelectedInspectionOption
        {
            get { return _selectedInspectionOption; }
            set
            {
                _selectedInspectionOption = value;
                RaisePropertyChanged(() => SelectedInspectionOption);
                Reload();
            }
        }

        public bool Toggled
        {
            get { return _toggled; }
            set
            {
                _toggled = value;
                RaisePropertyChanged(() => Toggled);
            }
        }

        /// <summary>
        /// Reloads only when the text becomes null or empty, so clearing the box restores the
        /// unsearched list, while typed text waits for OnSearch.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                RaisePropertyChanged(() => SearchText);
                if (string.IsNullOrEmpty(SearchText))
                {
                    Reload();
                }
            }
        }

        /// <summary>
        /// True only while LoadNext is fetching a page; LoadNext checks it to avoid overlapping
        /// page requests.
        /// </summary>
        public bool IsPaging
        {
            get { return _isPaging; }
            set
            {
                _isPaging = value;
                RaisePropertyChanged(() => IsPaging);
            }
        }

        public bool CanViewTyres
        {
            get { return _settingsService.HasPermission("tyres.viewAll"); }
        }

        public bool CanManageTyres
        {
            get { return _settingsService.HasPermission("tyres.manage"); }
        }

        #endregion Properties

        #region Commands

        public ICommand OnSearch => new Command(() =>
        {
            Reload();
        });

        public ICommand OnAdd => new Command(async () =>
        {
            await NavigationService.NavigateToAsync<AddTyreViewModel>();
        });

        public ICommand OnSelect => new Command<int>(async (Id) =>
        {
            await NavigationService.NavigateToAsync<TyreViewModel>(Id);
        });

        public ICommand OnRefresh => new Command(() =>
        {
            Reload();
        });

        #endregion Commands

        #region Services

        private readonly ITyreService _tyreService;
        private readonly ISettingsService _settingsService;
        private readonly IDialogService _dialogService;
        private readonly IMakeService _makeService;
        private readonly ISizeService _sizeService;
        private readonly IPatternService _patternService;
        private readonly IVehicleService _vehicleService;
        private readonly ISitesService _sitesService;

        #endregion Services

        #region Contructor + Lifecycle

        public TiresViewModel(
            ITyreService tyreService,
            ISettingsService settingsService,
            IDialogService dialogService,
            IMakeService makeService,
            ISizeService sizeService,
            IPatternService patternService,
            IVehicleService vehicleService,
            ISitesService sitesService)
        {
            _tyreService = tyreService;
            _settingsService = settingsService;
            _dialogService = dialogService;
            _makeService = makeService;
            _sizeService = sizeService;
            _patternService = patternService;
            _vehicleService = vehicleService;
            _sitesService = sitesService;

            //setup initial fitler states
            _selectedMake = null;
            _selectedSize = null;
            _selectedVehicle = null;
            _selectedPattern = null;
            _selectedSite = null;

            _inspectedOptions = new ObservableCollection<KeyValuePair<string, bool?>>
            {
                new KeyValuePair<string, bool?>("Inspected: All", null),
                new KeyValuePair<string, bool?>("Inspected: Yes", true),
                new KeyValuePair<string, bool?>("Inspected: No", false)
            };
            // Defaults are assigned through the fields rather than the properties, so the setters'
            // Reload is not triggered from the constructor.
            _selectedInspectionOption = InspectedOptions[0];

            _activeOptions = new ObservableCollection<KeyValuePair<string, bool?>>
            {
                new KeyValuePair<string, bool?>("Status: All", null),
                new KeyValuePair<string, bool?>("Status: Active", true),
                new KeyValuePair<string, bool?>("Status: Scrapped", false)
            };
            // Index 1 is "Status: Active", so the first fetch sends active: true rather than null.
            _selectedActiveOption = ActiveOptions[1];

            _locationOptions = new ObservableCollection<KeyValuePair<string, LocationTypeFilter?>>
            {
                new KeyValuePair<string, LocationTypeFilter?>("Location: All", null),
                new KeyValuePair<string, LocationTypeFilter?>("Location: None", LocationTypeFilter.None),
                new KeyValuePair<string, LocationTypeFilter?>("Location: Site", LocationTypeFilter.Site),
                new KeyValuePair<string, LocationTypeFilter?>("Location: Vehicle - Mounted", LocationTypeFilter.TyrePosition),
                new KeyValuePair<string, LocationTypeFilter?>("Location: Vehicle - Spare", LocationTypeFilter.Spare)
            };
            _selectedLocationOption = _locationOptions[0];

            DisplayTyres = new ObservableCollection<TyreOverview>();
        }

        /// <summary>
        /// Gate for non-forced reloads: while false, SetFilter without override and LoadNext return
        /// at once, so filter changes made during startup send no requests.
        /// </summary>
        private bool initialized = false;

        public async override Task InitializeAsync(object navigationData)
        {
            // Reset so that a repeated initialization also blocks filter-driven reloads until the
            // lookups are loaded.
            initialized = false;
            // The override bypasses the initialized gate so the first page loads before the lookup
            // lists.
            await SetFilter(true);
            await GetData();
            initialized = true;
        }

        #endregion Contructor + Lifecycle

        #region Methods

        public async Task GetData()
        {
            // The five lookups run concurrently. Each one skips its fetch when its collection is
            // already set, so repeated initialization reuses them. A failed fetch leaves its
            // collection null, so the next InitializeAsync tries it again.
            await Task.WhenAll(GetVehicles(), GetMakes(), GetPatterns(), GetSizes(), GetSites());
        }

        private async Task GetVehicles()
        {
            if (Vehicles == null)
            {
                var result = await _vehicleService.GetVehiclesOverviewAsync(
                _settingsService.AuthAccessToken, active: true);

                // On failure Vehicles stays null and the vehicle filter has nothing to list.
                if (result.IsSuccess)
                {
                    // Sorted by Name then Registration before the name is rewritten, e.g. Name
                    // "Truck 1" with Registration "AB12" shows as "Truck 1- AB12".
                    Vehicles = new ObservableCollection<VehicleOverview>(
                        result.Data.Data.OrderBy(x => x.Name).ThenBy(x => x.Registration)
                    .Select(x =>
                    {
                        x.Name = x.Name + "- " + x.Registration;
                        return x;
                    }));
                }
            }
        }

        private async Task GetSizes()
        {
            if (Sizes == null)
            {
                var result = await _sizeService.GetSizes(_settingsService.AuthAccessToken);

                if (result.IsSuccess)
                {
                    Sizes = new ObservableCollection<Size>(result.Data.OrderBy(x => x.Name));
                }
            }
        }

        private async Task GetSites()
        {
            if (Sites == null)
            {
                // Requests name order and also sorts locally by Name.
                var result = await _sitesService.GetSites(_settingsService.AuthAccessToken,
                    null, null, null, null, null, SortOrders.NameAsc);

                if (result.IsSuccess)
                {
                    // Sites and vehicles come back wrapped, so their list is result.Data.Data,
                    // whereas sizes, makes and patterns use result.Data directly.
                    Sites = new ObservableCollection<Site>(result.Data.Data.OrderBy(x => x.Name));
                }
            }
        }

        private async Task GetMakes()
        {
            if (Makes == null)
            {
                var result = await _makeService.GetMakes(_settingsService.AuthAccessToken);

                if (result.IsSuccess)
                {
                    Makes = new ObservableCollection<Make>(result.Data.OrderBy(x => x.Name));
                }
            }
        }

        private async Task GetPatterns()
        {
            if (Patterns == null)
            {
                var result = await _patternService.GetPatterns(_settingsService.AuthAccessToken);

                if (result.IsSuccess)
                {
                    // Ordered by make name then pattern name, then each Name is prefixed with its
                    // make, e.g. make "M" and pattern "P1" become "M P1". Because Patterns is
                    // filled only while null, the prefix is added once per view model.
                    Patterns = new ObservableCollection<Pattern>(
                        result.Data.OrderBy(x => x.Make.Name).ThenBy(x => x.Name)
                    .Select(x =>
                    {
                        x.Name = x.Make.Name + " " + x.Name;
                        return x;
                    }));
                }
            }
        }

        /// <summary>
        /// Page number, counted from 1. SetFilter resets it to 1, LoadNext raises it, and GetTyres
        /// sends it.
        /// </summary>
        private int page = 1;
        /// <summary>
        /// Rows requested per page. With a Total of 75, three pages are needed: 30, 30 and 15 rows.
        /// </summary>
        private readonly int pageSize = 30;

        /// <summary>
        /// Lets synchronous setters and commands start SetFilter without awaiting it; without the
        /// override it honours the initialized gate.
        /// </summary>
        private async void Reload() => await SetFilter();

        public async Task SetFilter(bool overide = false)
        {
            if (!overide && !initialized)
            {
                return;
            }
            // Set here and cleared by GetTyres only when that request finishes without being
            // superseded, so rapid filter changes keep IsBusy true until the last request ends.
            IsBusy = true;
            page = 1;
            // A fresh collection is assigned rather than the old one being cleared, and GetTyres
            // then adds page one into it.
            DisplayTyres = new ObservableCollection<TyreOverview>();
            await GetTyres();
        }

        public async void LoadNext()
        {
            // Skipped while a full reload or another page is running, so a page request cannot mix
            // with a reset list or advance the page twice.
            if (!initialized || IsBusy || IsPaging) { return; }

            // Before any successful fetch pageResult is null, and nothing is paged. Requests more
            // only while the server total is above the rows shown and the last page was not the
            // server's last. With Total 75 and pageSize 30, pages 1 to 3 load 30, 30 and 15 rows,
            // then 75 is not above 75 and paging stops.
            if (pageResult != null && pageResult.Total > DisplayTyres.Count && pageResult.Page < pageResult.PageCount)
            {
                IsPaging = true;
                page++;
                // Holds the previous result so that an unchanged pageResult after the fetch shows
                // that no new page was stored.
                var last = pageResult;
                await GetTyres();
                // A page that failed or was cancelled is asked for again on the next scroll, unless
                // a newer SetFilter has started again from page one.
                if (pageResult == last && page > 1)
                {
                    page--;
                }
                // Cleared on success, failure or cancellation alike, so a later scroll can try
                // again.
                IsPaging = false;
            }
        }

        /// <summary>
        /// Source for the request in flight, or null when none is pending. Each GetTyres replaces
        /// it, and only an uncancelled finish sets it back to null.
        /// </summary>
        private CancellationTokenSource cts;

        private async Task<bool> GetTyres()
        {
            // If the user picks a make and then a size quickly, the first request is cancelled and
            // only the second fills the list.
            if (cts != null)
                cts.Cancel(); // cancel any existing task
            // The local copy keeps this call's own source, so the check after the await still sees
            // this request's cancellation even after a newer call has replaced cts.
            var tokenSource = cts = new CancellationTokenSource();

            try
            {
                // Every filter goes as a nullable argument. An unselected lookup sends null, and
                // the "All" options send their null Value. SelectedMake's Id is passed as
                // casingId.
                var result = await _tyreService.GetTyresOverview(
                    _settingsService.AuthAccessToken,
                   page: page,
                   pageSize: pageSize,
                   search: SearchText,
                   casingId: SelectedMake?.Id,
                   patternId: SelectedPattern?.Id,
                   sizeId: SelectedSize?.Id,
                   vehicleId: SelectedVehicle?.Id,
                   active: SelectedActiveOption.Value,
                   siteId: SelectedSite?.Id,
                   locationType: SelectedLocationOption.Value,
                   inspected: SelectedInspectionOption.Value,
                   cancellationToken: tokenSource.Token);

                // Cancelled by a newer request after the answer came: the newer one owns the list,
                // cts and IsBusy.
                if (tokenSource.IsCancellationRequested)
                {
                    return true;
                }

                // On failure the list and pageResult stay unchanged, and IsBusy is still cleared
                // below.
                if (result.IsSuccess)
                {
                    // Stored only on success, so LoadNext keeps judging paging from the last good
                    // response.
                    pageResult = result.Data;

                    foreach (var tyre in result.Data.Data)
                    {
                        // Skips any tyre whose Id is already listed, so a row seen on an earlier
                        // page is not shown twice; each check scans the whole list.
                        if (DisplayTyres.FirstOrDefault(x => x.Id == tyre.Id) == null)
                        {
                            DisplayTyres.Add(tyre);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return true;
            }

            // No request is pending any more, so the next GetTyres has nothing to cancel.
            cts = null;
            IsBusy = false;

            // False means this request completed and was not superseded.
            return false;
        }

        #endregion Methods
    }
}
