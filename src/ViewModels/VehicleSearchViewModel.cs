/*
 * Drives a vehicle picker screen: it loads fleets and vehicle categories, then fetches vehicles
 * page by page using the current search text, fleet, status, inspection and category filters.
 * Changing most filters calls Reload, which restarts the list at page 1, while LoadNext adds the
 * next page when the view scrolls. Every fetch goes through GetVehicles, which cancels any earlier
 * request that is still running, so only the newest filter or page is added to the shared
 * DisplayVehicles list. InitializeAsync must run first: it stores the cancel and select callbacks
 * and sets initialized, and until then filter changes do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using GarroVia.Core.Common;
using GarroVia.Core.Models;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Navigation;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Fleets;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class VehicleSearchViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the list the view binds to. SetFilter swaps in a new instance instead of clearing
        /// it, so the binding is notified through DisplayVehicles' PropertyChanged.
        /// </summary>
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

        private ObservableCollection<Models.Fleet.Fleet> _fleets;
        public ObservableCollection<Models.Fleet.Fleet> Fleets
        {
            get { return _fleets; }
            set
            {
                _fleets = value;
                RaisePropertyChanged(() => Fleets);
            }
        }

        private Models.Fleet.Fleet _selectedFleet;
        public Models.Fleet.Fleet SelectedFleet
        {
            get { return _selectedFleet; }
            set
            {
                _selectedFleet = value;
                RaisePropertyChanged(() => SelectedFleet);
                // Each filter setter reloads from page 1, but SetFilter ignores the call until
                // InitializeAsync has finished.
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
                // Text being typed does not trigger a search; OnSearch does that. Clearing the box
                // (null or "") reloads at once so the unfiltered list returns.
                if (string.IsNullOrEmpty(SearchText))
                {
                    Reload();
                }
            }
        }

        /// <summary>
        /// Each option pairs a label with a nullable flag. The null "All" entry has its Value sent
        /// as null, so status is not restricted.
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

        /// <summary>
        /// True only while LoadNext is fetching a further page, so the view can show a paging
        /// indicator apart from IsBusy.
        /// </summary>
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
        /// Page numbers start at 1. pageResult keeps the last successful response, and LoadNext
        /// reads its Total to decide whether more pages exist.
        /// </summary>
        private int page = 1;
        private PagedResult<VehicleOverview> pageResult;
        private readonly int pageSize = 30;

        /// <summary>
        /// Blocks SetFilter while InitializeAsync is still loading, so the filter setters do not
        /// start fetches too early.
        /// </summary>
        private bool initialized;

        private Action<VehicleOverview> select;
        private System.Action cancel;

        /// <summary>
        /// Permission checks are read from the settings service each time these properties are
        /// read.
        /// </summary>
        public bool CanViewVehicles => _settingsService.HasPermission("vehicles.view");
        public bool CanInspectVehicles => _settingsService.HasPermission("vehicles.inspect");

        private readonly IVehicleService _vehicleService;
        private readonly ISettingsService _settingsService;
        private readonly IFleetService _fleetService;
        private readonly IVehicleCategoryService _vehicleCategoryService;

        /// <summary>
        /// The callbacks come from the navigation parameter. Before InitializeAsync runs they are
        /// null, and the commands then do nothing.
        /// </summary>
        public ICommand OnCancel => new Command(() =>
        {
            cancel?.Invoke();
        });
        public ICommand OnSelect => new Command((vehicle) =>
        {
            // The command parameter must be a VehicleOverview; anything else makes the cast throw.
            select?.Invoke((VehicleOverview)vehicle);
        });
        public ICommand OnRefresh => new Command(() =>
        {
            Reload();
        });

        public ICommand OnSearch => new Command(() =>
        {
            Reload();
        });

        public VehicleSearchViewModel(
            IVehicleService vehicleService,
            ISettingsService settingsService,
            IFleetService fleetService,
            IVehicleCategoryService vehicleCategoryService)
        {
            _vehicleService = vehicleService;
            _settingsService = settingsService;
            _fleetService = fleetService;
            _vehicleCategoryService = vehicleCategoryService;

            // Backing fields are set directly, so construction raises no change notification and
            // calls no Reload. The default is "Status: Active" (index 1) with inspection "All"
            // (index 0).
            _activeOptions = new ObservableCollection<KeyValuePair<string, bool?>>
            {
                new KeyValuePair<string, bool?>("Status: All", null),
                new KeyValuePair<string, bool?>("Status: Active", true),
                new KeyValuePair<string, bool?>("Status: Inactive", false)
            };
            _selectedActiveOption = ActiveOptions[1];

            _inspectedOptions = new ObservableCollection<KeyValuePair<string, bool?>>
            {
                new KeyValuePair<string, bool?>("Inspected: All", null),
                new KeyValuePair<string, bool?>("Inspected: Yes", true),
                new KeyValuePair<string, bool?>("Inspected: No", false)
            };
            _selectedInspectionOption = InspectedOptions[0];

            DisplayVehicles = new ObservableCollection<VehicleOverview>();
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // navigationData must be a VehicleSearchParameter, otherwise the cast throws before
            // any loading starts.
            VehicleSearchParameter searchParameter = (VehicleSearchParameter)navigationData;
            cancel = searchParameter.OnCancel;
            select = searchParameter.OnSelect;

            // Fleets and categories load before the first vehicle query, so category images can be
            // applied to the first page. overide lets that first query pass the initialized gate.
            initialized = false;
            await GetData();
            await SetFilter(overide: true);
            initialized = true;
        }

        /// <summary>
        /// Filter setters and commands cannot await, so this wrapper starts SetFilter without
        /// waiting for it.
        /// </summary>
        private async void Reload() => await SetFilter();

        public async Task SetFilter(bool overide = false)
        {
            // Calls made before initialization are dropped rather than queued. InitializeAsync's
            // own overide call then loads the list with whatever filters were set by that time.
            if (!overide && !initialized)
            {
                return;
            }

            IsBusy = true;
            page = 1;
            DisplayVehicles = new ObservableCollection<VehicleOverview>();

            await GetVehicles();
        }

        public async Task LoadNext()
        {
            // Skips paging while a filter reload or another page fetch is running, because both
            // set IsBusy.
            if (!initialized || IsBusy)
            {
                return;
            }
            // Example: Total 75 and pageSize 30. After pages 1 and 2 the list holds 60 items, so
            // page 3 is fetched. At 75 items the condition is false and paging stops.
            if (pageResult.Total > DisplayVehicles.Count)
            {
                IsPaging = true;
                var loaded = pageResult;
                page++;
                await GetVehicles();
                // A page that failed or was cancelled leaves pageResult as it was, so page steps
                // back and the next scroll asks for it again, unless a newer filter has meanwhile
                // started again from page 1.
                if (pageResult == loaded && page > 1)
                {
                    page--;
                }
                IsPaging = false;
            }
        }

        private async Task GetData()
        {
            // The token is read once and shared by both parallel loads.
            string authToken = _settingsService.AuthAccessToken;

            Task getFleets = Task.Run(async () =>
            {
                // Lists that are already loaded are kept, so running InitializeAsync again does
                // not fetch them again. A failed fleet response leaves Fleets null, so it is
                // retried next time.
                if (Fleets == null)
                {
                    var response = await _fleetService.GetFleets(authToken);
                    if (response.IsSuccess)
                    {
                        Fleets = new ObservableCollection<Models.Fleet.Fleet>(response.Data.OrderBy(x => x.Name));
                    }
                }
            });
            Task getVehicleCategories = Task.Run(async () =>
            {
                if (VehicleCategories == null)
                {
                    // Categories are cached on the service. Only the first caller fetches them,
                    // and later view models reuse that list.
                    if (_vehicleCategoryService.VehicleCategories == null)
                    {
                        await _vehicleCategoryService.GetAll(authToken);
                    }
                    VehicleCategories = _vehicleCategoryService.VehicleCategories;
                }
            });
            // Both loads run at the same time, and the method waits for both to finish.
            await Task.WhenAll(getFleets, getVehicleCategories);
        }

        /// <summary>
        /// Holds the token source of the request in flight, so a newer call can cancel it.
        /// </summary>
        private CancellationTokenSource cts;
        private async Task<bool> GetVehicles()
        {
            if (cts != null)
            {
                cts.Cancel();
            }
            var tokenSource = cts = new CancellationTokenSource();
            IsBusy = true;
            try
            {
                // Calls to this method can overlap, so the previous request is cancelled before a
                // new one starts. The service hands a cancelled request back as a failure, and an
                // answer can come in just after a newer call cancelled it, so a cancelled call
                // returns here and an outdated filter or page result is dropped rather than merged
                // into the list.
                var response = await _vehicleService.GetVehiclesOverviewAsync(
                    _settingsService.AuthAccessToken, page, pageSize, SearchText,
                    SelectedFleet?.Id, SelectedActiveOption.Value, SelectedInspectionOption.Value,
                    SelectedVehicleCategory?.Id, null, tokenSource.Token);
                if (tokenSource.IsCancellationRequested)
                {
                    return true;
                }
                if (response.IsSuccess)
                {
                    pageResult = response.Data;
                    foreach (VehicleOverview vehicle in response.Data.Data)
                    {
                        // Any vehicle whose Id is already in the list is skipped, so one vehicle
                        // appears only once across pages.
                        if (DisplayVehicles.FirstOrDefault(x => x.Id == vehicle.Id) == null)
                        {
                            // The image comes from the category list loaded in GetData. A vehicle
                            // with no category, or with a category that is not in that list (or
                            // when that list failed to load), keeps its own Image.
                            if (vehicle.VehicleCategoryId != null)
                            {
                                var category = VehicleCategories?.FirstOrDefault(a => a.Id == vehicle.VehicleCategoryId);

                                if (category != null)
                                {
                                    vehicle.Image = category.Image;
                                }
                            }
                            DisplayVehicles.Add(vehicle);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return true;
            }
            // Only a call that was not cancelled clears cts and IsBusy. A cancelled call leaves
            // both to the newer call that replaced it. The true/false result tells whether the
            // call was cancelled; SetFilter and LoadNext ignore it.
            cts = null;
            IsBusy = false;
            return false;
        }
    }
}
