/*
 * Drives a paged, filterable tyre list and hands the chosen tyre back through callbacks supplied
 * at navigation. InitializeAsync stores the navigation values and loads the first page of tyres
 * with SetFilter(true). It then fetches the vehicle, make, pattern, size and site lists for the
 * filter pickers, and only after that sets initialized. From then on, changing a filter, clearing
 * SearchText, or running OnSearch or OnRefresh goes through Reload and SetFilter, which reset to
 * page 1 and empty DisplayTyres before GetTyres, while LoadNext appends later pages. GetTyres and
 * LoadNext share page, pageResult, cts and the IsBusy and IsPaging flags, so a newer query cancels
 * an older one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Navigation;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Services;
using Xamarin.Forms;
using Size = GarroVia.Core.Models.APIModels.Size;

namespace GarroVia.Core.ViewModels
{
    public class TyreSearchViewModel : ViewModelBase
    {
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
        /// <summary>
        /// Option lists pair a label with the value sent to the tyre query; the "All" entry carries
        /// null, and null is passed as it is.
        /// </summary>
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
        /// Stocktake and site-exclusion values come only from the navigation parameter and go
        /// unchanged into every tyre query.
        /// </summary>
        private Guid? _stocktakeId;
        private bool? _excludeSite;
        private bool? _stocktakeFound;
        private bool _hideSiteFilter;

        /// <summary>
        /// The last successful page from the server. LoadNext reads its Total, Page and PageCount
        /// to decide whether another page exists, and only a successful answer replaces it.
        /// </summary>
        PagedResult<TyreOverview> pageResult;
        /// <summary>
        /// One-based number of the page to request next; SetFilter resets it to 1, and LoadNext
        /// moves it up, or back down if that page did not arrive.
        /// </summary>
        private int page = 1;
        readonly int pageSize = 30;
        /// <summary>
        /// Stays false until InitializeAsync has finished both the first tyre load and the picker
        /// lists; while it is false, Reload does nothing and LoadNext returns at once.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Callbacks from the navigation parameter; they stay null until InitializeAsync runs, and
        /// until then the commands that use them do nothing.
        /// </summary>
        Action<TyreOverview> select;
        private System.Action cancel;

        private readonly ITyreService _tyreService;
        private readonly ISettingsService _settingsService;
        private readonly IDialogService _dialogService;
        private readonly IMakeService _makeService;
        private readonly ISizeService _sizeService;
        private readonly IPatternService _patternService;
        private readonly IVehicleService _vehicleService;
        private readonly ISitesService _sitesService;

        public ObservableCollection<Make> Makes
        {
            get => _makes;
            set
            {
                _makes = value;
                RaisePropertyChanged(() => Makes);
            }
        }
        /// <summary>
        /// Like the other Selected* setters, this stores the value, raises the change and calls
        /// Reload, so each pick starts a fresh query from page 1 once initialized is true.
        /// </summary>
        public Make SelectedMake
        {
            get => _selectedMake;
            set
            {
                _selectedMake = value;
                RaisePropertyChanged(() => SelectedMake);
                Reload();
            }
        }
        public ObservableCollection<Size> Sizes
        {
            get => _sizes;
            set
            {
                _sizes = value;
                RaisePropertyChanged(() => Sizes);
            }
        }
        public ObservableCollection<Site> Sites
        {
            get => _sites;
            set
            {
                _sites = value;
                RaisePropertyChanged(() =>Sites);
            }
        }
        public Site SelectedSite
        {
            get => _selectedSite;
            set
            {
                _selectedSite = value;
                RaisePropertyChanged(()=>SelectedSite);
                Reload();
            }
        }
        public Size SelectedSize
        {
            get => _selectedSize;
            set
            {
                _selectedSize = value;
                RaisePropertyChanged(() => SelectedSize);
                Reload();
            }
        }
        public ObservableCollection<Pattern> Patterns
        {
            get => _patterns;
            set
            {
                _patterns = value;
                RaisePropertyChanged(() => Patterns);
            }
        }
        public Pattern SelectedPattern
        {
            get => _selectedPattern;
            set
            {
                _selectedPattern = value;
                RaisePropertyChanged(() => SelectedPattern);
                Reload();
            }
        }
        public ObservableCollection<VehicleOverview> Vehicles
        {
            get => _vehicles;
            set
            {
                _vehicles = value;
                RaisePropertyChanged(() => Vehicles);
            }
        }
        public VehicleOverview SelectedVehicle
        {
            get => _selectedVehicle;
            set
            {
                _selectedVehicle = value;
                RaisePropertyChanged(() => SelectedVehicle);
                Reload();
            }
        }
        public ObservableCollection<KeyValuePair<string, bool?>> ActiveOptions
        {
            get => _activeOptions;
            set
            {
                _activeOptions = value;
                RaisePropertyChanged(() => ActiveOptions);
            }
        }
        public KeyValuePair<string, bool?> SelectedActiveOption
        {
            get => _selectedActiveOption;
            set
            {
                _selectedActiveOption = value;
                RaisePropertyChanged(() => SelectedActiveOption);
                Reload();
            }
        }
        public ObservableCollection<KeyValuePair<string, LocationTypeFilter?>> LocationOptions
        {
            get => _locationOptions;
            set
            {
                _locationOptions = value;
                RaisePropertyChanged(() => LocationOptions);
            }
        }
        public KeyValuePair<string, LocationTypeFilter?> SelectedLocationOption
        {
            get => _selectedLocationOption;
            set
            {
                _selectedLocationOption = value;
                RaisePropertyChanged(() => SelectedLocationOption);
                Reload();
            }
        }
        public ObservableCollection<TyreOverview> DisplayTyres
        {
            get => _displayTyres;
            set
            {
                _displayTyres = value;
                RaisePropertyChanged(() => DisplayTyres);
            }
        }
        public ObservableCollection<KeyValuePair<string, bool?>> InspectedOptions
        {
            get => _inspectedOptions;
            set
            {
                _inspectedOptions = value;
                RaisePropertyChanged(() => InspectedOptions);
            }
        }
        public KeyValuePair<string, bool?> SelectedInspectionOption
        {
            get => _selectedInspectionOption;
            set
            {
                _selectedInspectionOption = value;
                RaisePropertyChanged(() => SelectedInspectionOption);
                Reload();
            }
        }
        public bool Toggled
        {
            get => _toggled;
            set
            {
                _toggled = value;
                RaisePropertyChanged(() => Toggled);
            }
        }
        /// <summary>
        /// Typing does not query; only clearing the text reloads, so an emptied box brings back the
        /// list without text filtering, and non-empty text waits for OnSearch. For example, typing
        /// "abc" sends nothing, and deleting it back to "" reloads.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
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
        public bool IsPaging
        {
            get => _isPaging;
            set
            {
                _isPaging = value;
                RaisePropertyChanged(() => IsPaging);
            }
        }

        /// <summary>
        /// Both permissions are read from the settings service on every access, not cached.
        /// </summary>
        public bool CanViewTyres => _settingsService.HasPermission("tyres.viewAll");
        public bool CanManageTyres => _settingsService.HasPermission("tyres.manage");

        public bool HideSiteFilter
        {
            get => _hideSiteFilter;
            set
            {
                _hideSiteFilter = value;
                RaisePropertyChanged(() => HideSiteFilter);
            }
        }

        /// <summary>
        /// Each read of a command property builds a new Command, and the null-conditional call
        /// makes it a no-op before InitializeAsync has stored the callback.
        /// </summary>
        public ICommand OnCancel
        {
            get
            {
                return new Command(() =>
                {
                    cancel?.Invoke();
                });
            }
        }

        /// <summary>
        /// The command parameter must be a TyreOverview, because it is cast directly before being
        /// passed to the select callback.
        /// </summary>
        public ICommand OnSelect
        {
            get
            {
                return new Command(tyre =>
                {
                    select?.Invoke((TyreOverview)tyre);
                });
            }
        }

        /// <summary>
        /// OnSearch and OnRefresh run the same reload, which queries from page 1 with the current
        /// SearchText and filters.
        /// </summary>
        public ICommand OnSearch
        {
            get
            {
                return new Command(() =>
                {
                    Reload();
                });
            }
        }

        public ICommand OnRefresh
        {
            get
            {
                return new Command(() =>
                {
                    Reload();
                });
            }
        }

        /// <summary>
        /// Defaults are written to the fields rather than the properties, so building the object
        /// triggers no Reload.
        /// </summary>
        public TyreSearchViewModel(ITyreService tyreService,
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
            // Index 0 is "Inspected: All", so no inspection value is sent until one is picked.
            _selectedInspectionOption = InspectedOptions[0];

            _activeOptions = new ObservableCollection<KeyValuePair<string, bool?>>
            {
                new KeyValuePair<string, bool?>("Status: All", null),
                new KeyValuePair<string, bool?>("Status: Active", true),
                new KeyValuePair<string, bool?>("Status: Scrapped", false)
            };
            // Index 1 is "Status: Active", so by default the query asks only for tyres whose
            // active value is true.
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

        public override async Task InitializeAsync(object navigationData)
        {
            // The navigation data must be a TyreSearchParameter; the cast throws otherwise.
            var searchParameter = (TyreSearchParameter)navigationData;
            cancel = searchParameter.OnCancel;
            select = searchParameter.OnSelect;
            _excludeSite = searchParameter.ExcludeSite;
            _stocktakeFound = searchParameter.StocktakeFound;
            _stocktakeId = searchParameter.StocktakeId;
            // Writing the field rather than SelectedSite raises no change and no Reload, but the
            // site still takes part in the first query, which reads SelectedSite.
            _selectedSite = searchParameter.Site;
            HideSiteFilter = searchParameter.HideSiteFilter;

            // Clearing the flag first makes any Reload during loading a no-op, while
            // SetFilter(true) passes the guard so that the first page of tyres loads before the
            // picker lists.
            initialized = false;
            await SetFilter(true);
            await GetData();

            initialized = true;
        }

        /// <summary>
        /// The five lookups run at the same time. Each one fetches only while its list is null, so
        /// loaded lists are kept across later calls and a failed one is requested again next time.
        /// If any request throws, awaiting WhenAll rethrows it and initialized stays false.
        /// </summary>
        public async Task GetData()
        {
            await Task.WhenAll(
                GetVehicles(),
                GetMakes(),
                GetPatterns(),
                GetSizes(),
                GetSites()
                );
        }

        private async Task GetVehicles()
        {
            if (Vehicles == null)
            {
                var response = await _vehicleService.GetVehiclesOverviewAsync(_settingsService.AuthAccessToken);

                if (response.IsSuccess)
                {
                    // Sorting by name and then registration uses the original names. Each item is
                    // then renamed in place to "Name- Registration", so two vehicles with the same
                    // name show apart.
                    Vehicles = new ObservableCollection<VehicleOverview>(response.Data.Data.OrderBy(x => x.Name).ThenBy(x => x.Registration).Select(x =>
                    {
                        x.Name = $"{x.Name}- {x.Registration}";
                        return x;
                    }));
                }
            }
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

        private async Task GetSites()
        {
            if (Sites == null)
            {
                // The server is asked for name order, and the list is ordered by Name again
                // locally.
                var response = await _sitesService.GetSites(_settingsService.AuthAccessToken, null, null, null, null, null, SortOrders.NameAsc);
                if (response.IsSuccess)
                {
                    Sites = new ObservableCollection<Site>(response.Data.Data.OrderBy(x => x.Name));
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
            if (Patterns == null)
            {
                var response = await _patternService.GetPatterns(_settingsService.AuthAccessToken);
                if (response.IsSuccess)
                {
                    // The list is ordered by make name and then pattern name, after which each
                    // pattern's Name is overwritten with "make pattern" on the Pattern objects
                    // themselves.
                    Patterns = new ObservableCollection<Pattern>(response.Data.OrderBy(x => x.Make.Name).ThenBy(x => x.Name).Select(x =>
                    {
                        x.Name = $"{x.Make.Name} {x.Name}";
                        return x;
                    }));
                }
            }
        }

        /// <summary>
        /// Async void, so nothing awaits it; overlapping calls are resolved by GetTyres cancelling
        /// the earlier request.
        /// </summary>
        private async void Reload() => await SetFilter();

        /// <summary>
        /// Source for the tyre request in flight. GetTyres cancels it when a newer request starts,
        /// and clears it when a request ends without being superseded.
        /// </summary>
        private CancellationTokenSource cts;
        public async Task SetFilter(bool overide = false)
        {
            // overide lets InitializeAsync load the first page before initialized is set; any
            // other call before then is dropped.
            if (!overide && !initialized)
            {
                return;
            }

            // IsBusy stays true until GetTyres finishes a request that was not superseded, which
            // also keeps LoadNext from paging in the meantime.
            IsBusy = true;
            page = 1;
            // Assigning a new collection raises one DisplayTyres change; GetTyres then adds the
            // results to it one by one.
            DisplayTyres = new ObservableCollection<TyreOverview>();
            await GetTyres();
        }

        public async Task LoadNext()
        {
            // Paging is ignored until InitializeAsync finishes and while a filter reload or another
            // page is running. This stops a scroll from advancing the page on top of a reset to
            // page 1, or twice for one answer.
            if (!initialized || IsBusy || IsPaging)
            {
                return;
            }

            // More pages exist only while the server's total exceeds what is shown and the last
            // page was not the server's last. For example, with a total of 75 and a page size of
            // 30, pages 1 to 3 load, and after that 75 is not greater than 75, so loading stops.
            if (pageResult != null && pageResult.Total > DisplayTyres.Count && pageResult.Page < pageResult.PageCount)
            {
                IsPaging = true;
                page++;
                var last = pageResult;
                await GetTyres();
                // A page that failed or was cancelled is asked for again on the next scroll, unless
                // a newer SetFilter has started again from page 1.
                if (pageResult == last && page > 1)
                {
                    page--;
                }
                IsPaging = false;
            }
        }

        /// <summary>
        /// Requests the current page with every filter and appends its tyres to DisplayTyres. It
        /// returns true when the request was cancelled, leaving cts and IsBusy to the newer
        /// request, and false otherwise; the callers shown ignore the result.
        /// </summary>
        private async Task<bool> GetTyres()
        {
            if(cts != null)
            {
                // Cancelling the earlier source signals its pending service call and its
                // continuation that a newer query has taken over.
                cts.Cancel();
            }

            // The local copy is needed because cts may already point at a newer source by the time
            // this response returns.
            var tokenSource = cts = new CancellationTokenSource();
            try
            {
                var response = await _tyreService.GetTyresOverview(_settingsService.AuthAccessToken,
                    page, pageSize, SearchText, SelectedMake?.Id,
                    SelectedPattern?.Id, SelectedSize?.Id, SelectedVehicle?.Id,
                    SelectedActiveOption.Value, null, SelectedSite?.Id, SelectedLocationOption.Value,
                    SelectedInspectionOption.Value, _stocktakeId, _stocktakeFound, _excludeSite, null, null, tokenSource.Token);

                // Cancelled by a newer call after the answer came: the newer call owns the list,
                // cts and IsBusy.
                if (tokenSource.IsCancellationRequested)
                {
                    return true;
                }

                // A failed response adds nothing and leaves pageResult as it was, which is what
                // LoadNext compares against to step page back.
                if (response.IsSuccess)
                {
                    pageResult = response.Data;
                    foreach (var tyre in response.Data.Data)
                    {
                        // Tyres already shown are skipped by Id, so a tyre that shifts onto the
                        // next page between requests appears once. Each check scans the whole
                        // list.
                        if (DisplayTyres.FirstOrDefault(x => x.Id == tyre.Id) == null)
                        {
                            DisplayTyres.Add(tyre);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // A TaskCanceledException from the service is handled like the cancelled check
                // above and returns without touching cts or IsBusy.
                return true;
            }
            // Only a request that was not superseded gets here, whether it succeeded or failed, so
            // clearing cts and IsBusy ends this query's own busy state.
            cts = null;
            IsBusy = false;
            return false;
        }
    }
}
