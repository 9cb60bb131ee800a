/*
 * Backs a paged, filterable list of vehicle overviews. InitializeAsync loads fleets and vehicle
 * categories in parallel, then forces the first page of vehicles; until it finishes, changing a
 * filter property starts no load. After that, each filter change, refresh or search empties
 * DisplayVehicles and asks for page 1 again, while LoadNext appends further pages of 30 as long as
 * the last result's Total exceeds the rows shown. GetVehicles is the one method that calls the
 * vehicle service; it shares page, pageResult, cts and IsBusy with its callers and cancels any
 * earlier request, so only the latest one fills the list.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Helpers;
using GarroVia.Core.Models;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Fleet;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Fleets;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class VehiclesViewModel : ViewModelBase
    {
        private ObservableCollection<VehicleOverview> _displayVehicles;
        public ObservableCollection<VehicleOverview> DisplayVehicles
        {
            get { return _displayVehicles; }
            set
            {
                _displayVehicles = value;
                RaisePropertyChanged(() => DisplayVehicles);
            }
        }

        // Filters
        private ObservableCollection<Fleet> _fleets;
        public ObservableCollection<Fleet> Fleets
        {
            get { return _fleets; }
            set
            {
                _fleets = value;
                RaisePropertyChanged(() => Fleets);
            }
        }

        private Fleet _selectedFleet;
        public Fleet SelectedFleet
        {
            get { return _selectedFleet; }
            set
            {
                _selectedFleet = value;
                RaisePropertyChanged(() => SelectedFleet);

                // Once initialized, every fleet choice restarts the list from page 1; before
                // InitializeAsync completes, SetFilter returns at once.
                Reload();
            }
        }


        private ObservableCollection<VehicleCategory> _vehicleCategories;
        public ObservableCollection<VehicleCategory> VehicleCategories
        {
            get { return _vehicleCategories; }
            set
            {
                _vehicleCategories = value;
                RaisePropertyChanged(() => VehicleCategories);
            }
        }

        private VehicleCategory _selectedVehicleCategory;
        public VehicleCategory SelectedVehicleCategory
        {
            get { return _selectedVehicleCategory; }
            set
            {
                _selectedVehicleCategory = value;
                RaisePropertyChanged(() => SelectedVehicleCategory);

                Reload();
            }
        }

        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                RaisePropertyChanged(() => SearchText);

                // Typing alone does not reload: the list refreshes here only when the text is
                // cleared, whether to null or to an empty string, and otherwise waits for
                // OnSearch.
                if (string.IsNullOrEmpty(SearchText))
                {
                    Reload();
                }
            }
        }

        /// <summary>
        /// Each entry pairs a label with the value sent to the service; the null value belongs to
        /// the "All" entry, so that filter is passed on as null.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, bool?>> _activeOptions;
        public ObservableCollection<KeyValuePair<string, bool?>> ActiveOptions
        {
            get { return _activeOptions; }
            set
            {
                _activeOptions = value;
                RaisePropertyChanged(() => ActiveOptions);
            }
        }

        private KeyValuePair<string, bool?> _selectedActiveOption;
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

        private ObservableCollection<KeyValuePair<string, bool?>> _inspectedOptions;
        public ObservableCollection<KeyValuePair<string, bool?>> InspectedOptions
        {
            get { return _inspectedOptions; }
            set
            {
                _inspectedOptions = value;
                RaisePropertyChanged(() => InspectedOptions);
            }
        }

        private KeyValuePair<string, bool?> _selectedInspectionOption;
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

        private ObservableCollection<KeyValuePair<string, bool?>> _typeOptions;
        public ObservableCollection<KeyValuePair<string, bool?>> TypeOptions
        {
            get { return _typeOptions; }
            set
            {
                _typeOptions = value;
                RaisePropertyChanged(() => TypeOptions);
            }
        }


        /// <summary>
        /// page is 1-based; SetFilter resets it to 1 and LoadNext moves it forward. pageSize is
        /// sent unchanged with every request.
        /// </summary>
        private int page = 1;
        private readonly int pageSize = 30;
        private bool _isPaging;
        public bool IsPaging
        {
            get { return _isPaging; }
            set
            {
                _isPaging = value;
                RaisePropertyChanged(() => IsPaging);
            }
        }

        /// <summary>
        /// pageResult holds the last successful response and is null until one arrives, which keeps
        /// LoadNext idle. initialized stays false during InitializeAsync, so the Reload calls made
        /// by the filter setters are ignored while it runs.
        /// </summary>
        PagedResult<VehicleOverview> pageResult;
        bool initialized = false;


        private readonly IVehicleService _vehicleService;
        private readonly ISettingsService _settingsService;
        private readonly IFleetService _fleetService;
        private readonly IVehicleCategoryService _vehicleCategoryService;

        /// <summary>
        /// Token source of the request now running, or null once the newest request has finished;
        /// GetVehicles cancels whatever is still held here before it starts another.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Both are read again from the settings service on each get, by permission name.
        /// </summary>
        public bool CanViewVehicles => _settingsService.HasPermission("vehicles.view");
        public bool CanInspectVehicles => _settingsService.HasPermission("vehicles.inspect");
        public VehiclesViewModel(
            IVehicleService vehicleService,
            ISettingsService settingsService,
            IFleetService fleetService,
            IVehicleCategoryService vehicleCategoryService)
        {
            _vehicleService = vehicleService;
            _settingsService = settingsService;
            _fleetService = fleetService;
            _vehicleCategoryService = vehicleCategoryService;

            _activeOptions = new ObservableCollection<KeyValuePair<string, bool?>>()
            {
                new KeyValuePair<string, bool?>("Status: All", null),
                new KeyValuePair<string, bool?>("Status: Active", true),
                new KeyValuePair<string, bool?>("Status: Inactive", false)
            };
            // Defaults are written to the backing fields, so no change notice or Reload fires
            // during construction; the list starts filtered to active vehicles with any inspection
            // state.
            _selectedActiveOption = _activeOptions[1];

            _inspectedOptions = new ObservableCollection<KeyValuePair<string, bool?>>()
            {
                new KeyValuePair<string, bool?>("Inspected: All", null),
                new KeyValuePair<string, bool?>("Inspected: Yes", true),
                new KeyValuePair<string, bool?>("Inspected: No", false)
            };
            _selectedInspectionOption = _inspectedOptions[0];

            // Starting with an empty collection lets LoadNext read Count before any data has
            // loaded.
            DisplayVehicles = new ObservableCollection<VehicleOverview>();
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // The order matters: categories must be loaded before the first page so GetVehicles
            // can copy category images, and the override lets SetFilter run while initialized is
            // still false.
            initialized = false;
            await GetData();
            await SetFilter(true);
            initialized = true;
        }

        /// <summary>
        /// Each get of these command properties builds a new Command; the detail command passes the
        /// tapped VehicleOverview on to VehicleDetailAsync.
        /// </summary>
        public ICommand VehicleDetailCommand => new Command<VehicleOverview>(async (vehicle) => await VehicleDetailAsync(vehicle));

        public ICommand OnRefresh => new Command(() =>
        {
            Reload();
        });

        public ICommand OnSearch => new Command(() =>
        {
            Reload();
        });

        /// <summary>
        /// async void, so setters and commands can start a reload without awaiting it.
        /// </summary>
        private async void Reload() => await SetFilter();

        public async Task SetFilter(bool overide = false)
        {
            // Without overide, nothing loads until InitializeAsync has finished.
            if (!overide && !initialized)
                return;

            // IsBusy is set before the list is replaced, so LoadNext returns early while the new
            // first page is pending.
            IsBusy = true;

            page = 1;
            // A fresh collection, rather than clearing the old one, drops the rows of the previous
            // filter; the new page 1 then fills it.
            DisplayVehicles = new ObservableCollection<VehicleOverview>();
            await GetVehicles();
        }

        public async void LoadNext()
        {
            // No paging before initialization, while any load is running, or before a first
            // successful page has supplied a Total.
            if (!initialized || IsBusy || pageResult == null)
                return;

            // Example: Total 75 with 30 rows shown asks for page 2; at 60 rows it asks for page 3;
            // at 75 rows nothing more is requested.
            if (pageResult.Total > DisplayVehicles.Count)
            {
                IsPaging = true;
                // loaded is kept so that afterwards it can be told whether this request replaced
                // pageResult.
                var loaded = pageResult;
                page++;
                await GetVehicles();
                // A page that failed or was cancelled leaves pageResult as it was, so page steps
                // back and the next scroll asks for it again, unless a newer filter has meanwhile
                // started again from page 1.
                if (pageResult == loaded && page > 1)
                    page--;
                IsPaging = false;
            }
        }

        private async Task GetData()
        {
            // The token is read once and shared by both parallel fetches.
            string authToken = _settingsService.AuthAccessToken;

            Task fleets = Task.Run(async () =>
            {
                // Fleets already held from an earlier initialization are kept; a failed fetch
                // leaves Fleets null, so the next InitializeAsync tries again.
                if (Fleets == null)
                {
                    ResponseObject<ObservableCollection<Fleet>> fleetResult = await _fleetService.GetFleets(authToken);
                    if (fleetResult.IsSuccess)
                    {
                        Fleets = new ObservableCollection<Fleet>(fleetResult.Data.OrderBy(x => x.Name));
                    }
                }
            });

            Task categories = Task.Run(async () =>
            {
                if(VehicleCategories == null)
                {
                    // The category service keeps its own VehicleCategories and is asked to fetch
                    // only while that is still null; this view model then takes that same
                    // collection.
                    if (_vehicleCategoryService.VehicleCategories == null)
                        await _vehicleCategoryService.GetAll(authToken);
                    VehicleCategories = _vehicleCategoryService.VehicleCategories;
                }
            });

            // Both fetches run as thread-pool tasks and are awaited together.
            await Task.WhenAll(fleets, categories);
        }

        private async Task<bool> GetVehicles()
        {
            // Cancelling the previous token ends any in-flight request from an earlier filter or
            // page; the service hands it back as a failure, and that call returns without adding
            // rows, so only the newest request adds rows to DisplayVehicles.
            if (cts != null)
                cts.Cancel();

            // tokenSource is kept locally because a newer call may replace cts while this one
            // awaits.
            var tokenSource = cts = new CancellationTokenSource();

            IsBusy = true;

            try
            {
                // Filters go through as they stand: a null SearchText, fleet or category, and the
                // null "All" options, are passed on as null; the argument after the category is
                // always null here.
                ResponseObject<PagedResult<VehicleOverview>> response = await _vehicleService.GetVehiclesOverviewAsync(
                    _settingsService.AuthAccessToken,
                    page,
                    pageSize,
                    SearchText,
                    SelectedFleet?.Id,
                    SelectedActiveOption.Value,
                    SelectedInspectionOption.Value,
                    SelectedVehicleCategory?.Id,
                    null,
                    tokenSource.Token);

                // An answer can also come in just after a newer call cancelled this one; it is
                // dropped the same way.
                if (tokenSource.IsCancellationRequested)
                    return true;

                if (response.IsSuccess)
                {
                    // Only a successful response replaces pageResult; a failed one leaves the
                    // previous Total and the list unchanged, but IsBusy is still cleared below.
                    pageResult = response.Data;

                    foreach (VehicleOverview vehicle in response.Data.Data)
                    {
                        // Rows whose Id is already shown are skipped, so a vehicle returned by two
                        // pages appears once.
                        if(DisplayVehicles.FirstOrDefault(x => x.Id == vehicle.Id) == null)
                        {
                            if (vehicle.VehicleCategoryId.HasValue)
                            {
                                // A category id with no matching entry in VehicleCategories, or no
                                // VehicleCategories after a failed fetch, leaves the vehicle's Image
                                // unchanged.
                                var category = VehicleCategories?.FirstOrDefault(a => a.Id == vehicle.VehicleCategoryId);
                                if (category != null)
                                    vehicle.Image = category.Image;
                            }
                            DisplayVehicles.Add(vehicle);
                        }
                    }
                }
            }
            catch(TaskCanceledException)
            {
                // Treated like a late answer: cts and IsBusy are left for the newer call to clear.
                return true;
            }


            // Reached only by a request that was not cancelled. The return value is true for a
            // dropped request and false otherwise.
            cts = null;
            IsBusy = false;
            return false;
        }


        private async Task VehicleDetailAsync(VehicleOverview vehicle)
        {
            // The vehicle's Id is the navigation data handed to VehicleViewModel.
            await NavigationService.NavigateToAsync<VehicleViewModel>(vehicle.Id);
        }
    }
}
