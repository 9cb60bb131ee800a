/*
 * Shows one vehicle. InitializeAsync stores the vehicle id taken from navigation, and RefreshData
 * loads the vehicle, its category from the cached category list and the vehicle's tyre overview.
 * RefreshData then puts in Spares the tyres that sit on no axle position. IsBusy keeps two loads
 * from overlapping. The commands open the tyre position, tyre and inspection screens, and the
 * inspection callback pushes this vehicle again and then trims the back stack twice.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    /// <summary>
    /// One vehicle: details, axle diagram (drawn by the view) and the spares on it.
    /// </summary>
    public class VehicleViewModel : ViewModelBase
    {
        #region Fields

        private int _vehicleId;
        private Vehicle _vehicle;
        private VehicleCategory _vehicleCategory;
        private ObservableCollection<TyreOverview> _tyres;
        private ObservableCollection<TyreOverview> _spares;
        private bool _viewSpares;
        private bool _initialized;
        private readonly IVehicleService _vehicleService;
        private readonly ITyreService _tyreService;
        private readonly IVehicleCategoryService _vehicleCategoryService;
        private readonly ISettingsService _settingsService;

        #endregion

        #region Properties

        public Vehicle Vehicle
        {
            get => _vehicle;
            set { _vehicle = value; RaisePropertyChanged(() => Vehicle); }
        }

        public VehicleCategory VehicleCategory
        {
            get => _vehicleCategory;
            set { _vehicleCategory = value; RaisePropertyChanged(() => VehicleCategory); }
        }

        /// <summary>
        /// Every tyre on the vehicle, fitted and spare; the diagram finds its serials here.
        /// </summary>
        public ObservableCollection<TyreOverview> Tyres
        {
            get => _tyres;
            set { _tyres = value; RaisePropertyChanged(() => Tyres); }
        }

        public ObservableCollection<TyreOverview> Spares
        {
            get => _spares;
            set { _spares = value; RaisePropertyChanged(() => Spares); }
        }

        public bool ViewSpares
        {
            get => _viewSpares;
            set { _viewSpares = value; RaisePropertyChanged(() => ViewSpares); }
        }

        /// <summary>
        /// Raised true after each load; the view then draws the diagram.
        /// </summary>
        public bool Initialized
        {
            get => _initialized;
            set { _initialized = value; RaisePropertyChanged(() => Initialized); }
        }

        /// <summary>
        /// Both are checked again on every read rather than cached, and no change notification is
        /// raised for them, so a bound view sees a permission change only when it reads them again.
        /// </summary>
        public bool CanViewAllTyres => _settingsService.HasPermission("tyres.viewAll");
        public bool CanInspectVehicles => _settingsService.HasPermission("vehicles.inspect");

        #endregion

        #region Commands

        /// <summary>
        /// Every read of a command property builds a new Command; this one flips ViewSpares, which
        /// raises its own change.
        /// </summary>
        public ICommand OnToggleViewSpares => new Command(() => ViewSpares = !ViewSpares);

        public ICommand OnTirePositionTap => new Command<TirePosition>(async position =>
        {
            // Taps that arrive with no position, or before the vehicle has loaded, are ignored.
            if (position == null || Vehicle == null)
                return;
            // An empty position gets a null tyre; otherwise the tyre is matched by location, for
            // example current location 57 picks the tyre whose LocationId is 57, or null when
            // Tyres holds none.
            var tyre = position.CurrentLocation == null ? null : Tyres?.FirstOrDefault(t => t.LocationId == position.CurrentLocation.Id);
            await NavigationService.NavigateToAsync<TirePositionViewModel>(new TirePositionNavigation(Vehicle, position, tyre));
        });

        /// <summary>
        /// Passes only the tyre id, which TyreViewModel receives as its navigation data.
        /// </summary>
        public ICommand OnViewTyre => new Command<TyreOverview>(async tyre => await NavigationService.NavigateToAsync<TyreViewModel>(tyre.Id));

        /// <summary>
        /// The three inspection commands differ only in the MountType they hand to Inspection.
        /// </summary>
        public ICommand OnInspect => new Command<TyreOverview>(async tyre => await Inspection(tyre, MountType.Inspecting));

        public ICommand OnMoveToSite => new Command<TyreOverview>(async tyre => await Inspection(tyre, MountType.MovingToSite));

        public ICommand OnMoveToSpare => new Command<TyreOverview>(async tyre => await Inspection(tyre, MountType.MovingToSpare));

        /// <summary>
        /// Shows the image loader's exception message in an alert.
        /// </summary>
        public ICommand OnImageLoadException => new Command<Exception>(async ex =>
            await DialogService.ShowAlertAsync(ex.Message, "Axle icon not loaded", "Close"));

        #endregion

        #region Constructor

        public VehicleViewModel(IVehicleService vehicleService, ITyreService tyreService, IVehicleCategoryService vehicleCategoryService, ISettingsService settingsService)
        {
            _vehicleService = vehicleService;
            _tyreService = tyreService;
            _vehicleCategoryService = vehicleCategoryService;
            _settingsService = settingsService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// navigationData is the vehicle id (a boxed int).
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            // This is an unboxing, so navigationData must be a boxed int: another type throws
            // InvalidCastException and null throws NullReferenceException.
            _vehicleId = (int)navigationData;
            await RefreshData();
        }

        /// <summary>
        /// Loads the vehicle, its category and its tyres. The page calls it on each appearance; before
        /// InitializeAsync has given the id there is nothing to load.
        /// </summary>
        public async Task RefreshData()
        {
            // IsBusy also guards against re-entry: a call made while a load is running returns at
            // once and is not queued.
            if (_vehicleId == 0 || IsBusy)
                return;
            IsBusy = true;
            // The same access token is used for the vehicle, category and tyre requests.
            string token = _settingsService.AuthAccessToken;
            var vehicleResponse = await _vehicleService.GetVehicleAsync(_vehicleId, token);
            // On failure IsBusy is cleared before the alert is awaited, Vehicle, Tyres and Spares
            // keep their earlier values, and Initialized is not set.
            if (!vehicleResponse.IsSuccess)
            {
                IsBusy = false;
                await DialogService.ShowAlertAsync(vehicleResponse.Message, "Vehicle not loaded", "Close");
                return;
            }
            // Categories are requested only while the service's list is null, so later refreshes
            // reuse the list.
            if (_vehicleCategoryService.VehicleCategories == null)
                await _vehicleCategoryService.GetAll(token);
            // A failed tyre request is not reported; it just leaves Tyres and Spares empty.
            var tyresResponse = await _tyreService.GetTyresOverview(token, vehicleId: _vehicleId);
            // There are no awaits from here on, so the vehicle, category and tyre properties
            // change one after another in a single run.
            Vehicle = vehicleResponse.Data;
            // Null while the category list is null, or when no category matches the vehicle's
            // VehicleCategoryId.
            VehicleCategory = _vehicleCategoryService.VehicleCategories?.FirstOrDefault(c => c.Id == Vehicle.VehicleCategoryId);
            Tyres = new ObservableCollection<TyreOverview>(tyresResponse.IsSuccess ? tyresResponse.Data.Data : Enumerable.Empty<TyreOverview>());
            // Location ids of every occupied axle position, cast to int? so the list can be
            // compared with each tyre's LocationId.
            var fitted = Vehicle.Axles.SelectMany(a => a.TirePositions).Where(p => p.CurrentLocation != null).Select(p => (int?)p.CurrentLocation.Id).ToList();
            // For example, with positions holding locations 10 and 11 and tyres at 10, 11 and 12,
            // only the tyre at 12 becomes a spare; a tyre with no LocationId also counts as a
            // spare.
            Spares = new ObservableCollection<TyreOverview>(Tyres.Where(t => !fitted.Contains(t.LocationId)));
            IsBusy = false;
            Initialized = true;
        }

        /// <summary>
        /// A spare to the inspection screen; once saved the vehicle reopens in place of this page.
        /// </summary>
        private Task Inspection(TyreOverview tyre, MountType type)
        {
            // The navigation data carries the chosen tyre, this vehicle and its id, and the mount
            // type that selects inspection, move to site or move to spare.
            return NavigationService.NavigateToAsync<InspectionViewModel>(new InspectionNavigation
            {
                Tyre = tyre,
                Vehicle = Vehicle,
                VehicleId = Vehicle.Id,
                Type = type,
                ChangesSavedCallback = async () =>
                {
                    // Passes the vehicle id as a boxed int, the navigation data that
                    // InitializeAsync expects.
                    await NavigationService.NavigateToAsync<VehicleViewModel>(Vehicle.Id);
                    // Two back-stack removals run only after the new vehicle page has been pushed.
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
            });
        }

        #endregion
    }
}
