/*
 * Backs a tyre operation screen whose mode comes from the InspectionNavigation passed to
 * InitializeAsync: inspecting, rotating, mounting, or moving or removing a tyre to a site or to
 * spare. InitializeAsync copies the navigation data, loads lookup lists in parallel through
 * GetData, and for the picker modes starts a paged search that fills DisplaySelection with tyres,
 * sites or vehicles. Filter setters and commands restart that search from page 1 through
 * SetFilter, LoadNext appends later pages, and a shared CancellationTokenSource lets a newer
 * search supersede an older one. Tread and pressure readings come from typing or from the
 * Bluetooth scanner, and the setters of the inputs IsSaveable reads recompute CanSave. Save turns
 * the form into one TyreCard sent through the location service, then calls the navigation's saved
 * callback.
 */
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarroVia.Core.Helpers;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Fleet;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.AudioManager;
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.Services.Fleets;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Core.ViewModels.Base;
using Action = GarroVia.Core.Models.APIModels.Action;
using Size = GarroVia.Core.Models.APIModels.Size;
using DisplaySelection = System.Collections.ObjectModel.ObservableCollection<object>;
using System.Collections.ObjectModel;
using System.Threading;
using System.Globalization;
using GarroVia.Services;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    /// <summary>
    /// Lookup lists survive repeated InitializeAsync calls on one instance, because each loader
    /// fetches only while its list is still null; the filter selections, by contrast, are cleared
    /// on every InitializeAsync.
    /// </summary>
    public class InspectionViewModel : ViewModelBase
    {
        #region Binding Properties
        /// <summary>
        /// These three are copied from the navigation data in InitializeAsync and raise no change
        /// notification. TyrePositionId goes into the saved TyreCard, while SiteId and VehicleId
        /// are sent to the site and vehicle searches as one-element lists when set.
        /// </summary>
        public int? TyrePositionId { get; set; }
        public int? SiteId { get; set; }
        public int? VehicleId { get; set; }

        /// <summary>
        /// Holds sites, vehicle overviews or tyre overviews depending on the mode, typed as plain
        /// objects, which is why GetSelectionData compares Ids through dynamic. SetFilter replaces
        /// the whole collection, LoadNext appends to it, and its Count is what LoadNext compares
        /// with the server's Total.
        /// </summary>
        private DisplaySelection _displaySelection;
        public DisplaySelection DisplaySelection
        {
            get => _displaySelection;
            set
            {
                _displaySelection = value;
                RaisePropertyChanged(() => DisplaySelection);
            }
        }

        private ObservableCollection<ObservationType> _observationTypes;
        public ObservableCollection<ObservationType> ObservationTypes
        {
            get => _observationTypes;
            set
            {
                _observationTypes = value;
                RaisePropertyChanged(() => ObservationTypes);
            }
        }

        private ObservableCollection<Observation> _observations;
        public ObservableCollection<Observation> Observations
        {
            get => _observations;
            set
            {
                _observations = value;
                RaisePropertyChanged(() => Observations);
            }
        }

        private ObservableCollection<Action> _actions;
        public ObservableCollection<Action> Actions
        {
            get => _actions;
            set
            {
                _actions = value;
                RaisePropertyChanged(() => Actions);
            }
        }

        /// <summary>
        /// Observation rows attached to the saved card. The constructor hooks CollectionChanged on
        /// the initial collection so adding or removing rows re-runs CalcCanSave, and this setter
        /// re-runs it when the whole collection is replaced.
        /// </summary>
        private ObservableCollection<TyreObservation> _tyreObservations;
        public ObservableCollection<TyreObservation> TyreObservations
        {
            get => _tyreObservations;
            set
            {
                _tyreObservations = value;
                RaisePropertyChanged(() => TyreObservations);
                CalcCanSave();
            }
        }

        private ObservableCollection<Size> _sizes;
        public ObservableCollection<Size> Sizes
        {
            get => _sizes;
            set
            {
                _sizes = value;
                RaisePropertyChanged(() => Sizes);
            }
        }

        private ObservableCollection<Site> _sites;
        public ObservableCollection<Site> Sites
        {
            get => _sites;
            set
            {
                _sites = value;
                RaisePropertyChanged(() => Sites);
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string _query;
        public string Query
        {
            get => _query;
            set
            {
                _query = value;
                RaisePropertyChanged(() => Query);

                // Typing alone does not search; only clearing the text reloads at once, and any
                // other query runs when OnSearch is invoked.
                if (string.IsNullOrEmpty(Query))
                    SetFilter();
            }
        }

        /// <summary>
        /// Each of the three selection setters re-runs both CalcCanSave and CalcShowSelector, so
        /// making the pick the mode needs hides the picker and can enable saving.
        /// </summary>
        private TyreOverview _selectedTyre;
        public TyreOverview SelectedTyre
        {
            get => _selectedTyre;
            set
            {
                _selectedTyre = value;
                RaisePropertyChanged(() => SelectedTyre);
                CalcCanSave();
                CalcShowSelector();
            }
        }

        private Site _selectedSite;
        public Site SelectedSite
        {
            get => _selectedSite;
            set
            {
                _selectedSite = value;
                RaisePropertyChanged(() => SelectedSite);
                CalcCanSave();
                CalcShowSelector();
            }
        }

        private VehicleOverview _selectedVehicle;
        public VehicleOverview SelectedVehicle
        {
            get => _selectedVehicle;
            set
            {
                _selectedVehicle = value;
                RaisePropertyChanged(() => SelectedVehicle);
                CalcCanSave();
                CalcShowSelector();
            }
        }

        private InspectionNavigation _inspectionNavigation;
        public InspectionNavigation InspectionNavigation
        {
            get => _inspectionNavigation;
            set
            {
                _inspectionNavigation = value;
                RaisePropertyChanged(() => InspectionNavigation);
            }
        }

        /// <summary>
        /// Free text. For distance-based vehicles it only has to be non-empty to save; Save parses
        /// it, and text that is not an integer becomes a null odometer on the card.
        /// </summary>
        private string _odometer;
        public string Odometer
        {
            get => _odometer;
            set
            {
                _odometer = value;
                RaisePropertyChanged(() => Odometer);
                CalcCanSave();
            }
        }

        /// <summary>
        /// Used instead of Odometer when the vehicle's OdometerMetric is set and is not Distance.
        /// Save stores hours*60+minutes, and InitializeAsync splits the stored value back, e.g. 125
        /// gives Hours 2 and Minutes 5.
        /// </summary>
        private string _hours;
        public string Hours
        {
            get => _hours;
            set
            {
                _hours = value;
                RaisePropertyChanged(() => Hours);
                CalcCanSave();
            }
        }

        private string _minutes;
        public string Minutes
        {
            get => _minutes;
            set
            {
                _minutes = value;
                RaisePropertyChanged(() => Minutes);
                CalcCanSave();
            }
        }

        private DateTime _date;
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        /// <summary>
        /// The three tread fields are filled by hand or by the scanner handler in inner, center,
        /// outer order, and are parsed with TryParseNullableDouble only in Save, so unparseable
        /// text is sent as null.
        /// </summary>
        private string _treadInner;
        public string TreadInner
        {
            get => _treadInner;
            set
            {
                _treadInner = value;

                RaisePropertyChanged(() => TreadInner);
            }
        }

        private string _treadCenter;
        public string TreadCenter
        {
            get => _treadCenter;
            set
            {
                _treadCenter = value;
                RaisePropertyChanged(() => TreadCenter);
            }
        }

        private string _treadOuter;
        public string TreadOuter
        {
            get => _treadOuter;
            set
            {
                _treadOuter = value;

                RaisePropertyChanged(() => TreadOuter);
            }
        }

        private string _pressure;
        public string Pressure
        {
            get => _pressure;
            set
            {
                _pressure = value;
                RaisePropertyChanged(() => Pressure);
                // PressurePercentage is recomputed only here, so setting RecommendedPressure later
                // leaves it unchanged until Pressure is set again. Example: Pressure "8,5" with a
                // recommended 8 parses to 8.5 and gives 8.5 / 8 * 100 = 106.25, rounded to 106.
                if (RecommendedPressure.HasValue)
                {
                    // Unparseable or empty text reports 0 percent rather than null while a
                    // recommended value exists.
                    if (!(TryParseNullableDouble(value) is double pressure))
                    {
                        PressurePercentage = 0;
                        return;
                    }
                    PressurePercentage = (int)Math.Round(pressure / RecommendedPressure.Value * 100);
                }
                else
                {
                    PressurePercentage = null;
                }
            }
        }

        private double? _recommendedPressure;
        public double? RecommendedPressure
        {
            get => _recommendedPressure;
            set
            {
                _recommendedPressure = value;
                RaisePropertyChanged(() => RecommendedPressure);
            }
        }

        /// <summary>
        /// Null means no recommended pressure is known; 0 means the entered pressure could not be
        /// parsed, or the initial value set by InitializeAsync.
        /// </summary>
        private int? _pressurePercentage;
        public int? PressurePercentage
        {
            get => _pressurePercentage;
            set
            {
                _pressurePercentage = value;
                RaisePropertyChanged(() => PressurePercentage);
            }
        }

        private string _note;
        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                RaisePropertyChanged(() => Note);
            }
        }

        /// <summary>
        /// Written only through CalcCanSave and by InitializeAsync's reset; Save does not read it.
        /// </summary>
        private bool _canSave;
        public bool CanSave
        {
            get => _canSave;
            set
            {
                _canSave = value;
                RaisePropertyChanged(() => CanSave);
            }
        }

        private ObservableCollection<SiteType> _siteTypes;
        public ObservableCollection<SiteType> SiteTypes
        {
            get => _siteTypes;
            set
            {
                _siteTypes = value;
                RaisePropertyChanged(() => SiteTypes);
            }
        }

        private ObservableCollection<Make> _makes;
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
        /// Make, pattern and size filter the tyre search used in Mounting mode; each setter
        /// restarts that search through SetFilter, which returns at once until initialized is true.
        /// </summary>
        private Make _selectedMake;
        public Make SelectedMake
        {
            get => _selectedMake;
            set
            {
                _selectedMake = value;
                RaisePropertyChanged(() => SelectedMake);
                SetFilter();
            }
        }

        private ObservableCollection<Pattern> _patterns;
        public ObservableCollection<Pattern> Patterns
        {
            get => _patterns;
            set
            {
                _patterns = value;
                RaisePropertyChanged(() => Patterns);
            }
        }

        private Pattern _selectedPattern;
        public Pattern SelectedPattern
        {
            get => _selectedPattern;
            set
            {
                _selectedPattern = value;
                RaisePropertyChanged(() => SelectedPattern);
                SetFilter();
            }
        }

        private Size _selectedSize;
        public Size SelectedSize
        {
            get => _selectedSize;
            set
            {
                _selectedSize = value;
                RaisePropertyChanged(() => SelectedSize);
                SetFilter();
            }
        }

        /// <summary>
        /// Filters the site search used by the two to-site modes.
        /// </summary>
        private SiteType _selectedSiteType;
        public SiteType SelectedSiteType
        {
            get => _selectedSiteType;
            set
            {
                _selectedSiteType = value;
                RaisePropertyChanged(() => SelectedSiteType);
                SetFilter();
            }
        }

        private ObservableCollection<VehicleOverview> _vehicles;
        public ObservableCollection<VehicleOverview> Vehicles
        {
            get => _vehicles;
            set
            {
                _vehicles = value;
                RaisePropertyChanged(() => Vehicles);
            }
        }

        /// <summary>
        /// Site and vehicle filters for the tyre search in Mounting mode, distinct from
        /// SelectedSite and SelectedVehicle, which are the picked targets.
        /// </summary>
        private Site _selectedSiteFilter;
        public Site SelectedSiteFilter
        {
            get => _selectedSiteFilter;
            set
            {
                _selectedSiteFilter = value;
                RaisePropertyChanged(() => SelectedSiteFilter);
                SetFilter();
            }
        }

        private VehicleOverview _selectedVehicleFilter;
        public VehicleOverview SelectedVehicleFilter
        {
            get => _selectedVehicleFilter;
            set
            {
                _selectedVehicleFilter = value;
                RaisePropertyChanged(() => SelectedVehicleFilter);
                SetFilter();
            }
        }

        private ObservableCollection<Fleet> _fleets;
        public ObservableCollection<Fleet> Fleets
        {
            get => _fleets;
            set
            {
                _fleets = value;
                RaisePropertyChanged(() => Fleets);
            }
        }

        /// <summary>
        /// Fleet and category filters for the vehicle search in MovingToSpare mode.
        /// </summary>
        private Fleet _selectedFleetFilter;
        public Fleet SelectedFleetFilter
        {
            get => _selectedFleetFilter;
            set
            {
                _selectedFleetFilter = value;
                RaisePropertyChanged(() => SelectedFleetFilter);
                SetFilter();
            }
        }

        private ObservableCollection<VehicleCategory> _vehicleCategories;
        public ObservableCollection<VehicleCategory> VehicleCategories
        {
            get => _vehicleCategories;
            set
            {
                _vehicleCategories = value;
                RaisePropertyChanged(() => VehicleCategories);
            }
        }

        private VehicleCategory _selectedVehicleCategory;
        public VehicleCategory SelectedVehicleCategory
        {
            get => _selectedVehicleCategory;
            set
            {
                _selectedVehicleCategory = value;
                RaisePropertyChanged(() => SelectedVehicleCategory);
                SetFilter();
            }
        }

        /// <summary>
        /// True while LoadNext awaits a page; it stops further LoadNext calls and makes IsSaveable
        /// return false until the page arrives.
        /// </summary>
        private bool _isPaging;

        public bool IsPaging
        {
            get => _isPaging;
            set
            {
                _isPaging = value;
                RaisePropertyChanged(() => IsPaging);
                CalcCanSave();
            }
        }

        /// <summary>
        /// True while GetData loads the lookup lists; IsSaveable returns false for the whole load.
        /// </summary>
        private bool _loadingData;

        public bool LoadingData
        {
            get => _loadingData;
            set
            {
                _loadingData = value;
                RaisePropertyChanged(() => LoadingData);
                CalcCanSave();
            }
        }

        /// <summary>
        /// Derived only by CalcShowSelector; true while a picker mode still lacks its selection.
        /// </summary>
        private bool _showSelector;

        public bool ShowSelector
        {
            get => _showSelector;
            set
            {
                _showSelector = value;
                RaisePropertyChanged(() => ShowSelector);
            }
        }

        /// <summary>
        /// These three are read from the current settings on every access; this class raises no
        /// change notification for them.
        /// </summary>
        public string DistanceAbbr => LocalizationHelper.GetDistanceAbbr(_settingsService.Settings.Distance);

        public string DepthAbbr => LocalizationHelper.GetDepthUnitOfMeassure(_settingsService.Settings.TreadDepth);
        public string PressureAbbr => LocalizationHelper.GetPressureAbbr(_settingsService.Settings.Pressure);
        /// <summary>
        /// Setting it re-derives IsInspecting and IsMoving through CalcFormLayout. getTitle,
        /// CalcShowSelector and the saved card read this property, while GetData, LoadNext,
        /// IsSaveable and GetSelectionData read InspectionNavigation.Type directly; InitializeAsync
        /// keeps the two equal.
        /// </summary>
        private MountType _mountType;
        public MountType MountType
        {
            get => _mountType;
            set
            {
                _mountType = value;
                RaisePropertyChanged(() => MountType);
                CalcFormLayout();
            }
        }

        private bool _isMoving;
        public bool IsMoving
        {
            get => _isMoving;
            set
            {
                _isMoving = value;
                RaisePropertyChanged(() => IsMoving);
            }
        }

        private bool _isInspecting;
        public bool IsInspecting
        {
            get => _isInspecting;
            set
            {
                _isInspecting = value;
                RaisePropertyChanged(() => IsInspecting);
            }
        }

        /// <summary>
        /// Its OdometerMetric decides whether the form asks for an odometer reading or for hours
        /// and minutes, both in IsSaveable and in Save.
        /// </summary>
        private Models.Vehicle.Vehicle _vehicle;
        public Models.Vehicle.Vehicle Vehicle
        {
            get => _vehicle;
            set
            {
                _vehicle = value;
                RaisePropertyChanged(() => Vehicle);
            }
        }

        private VehicleCategory _vehicleCategory;
        public VehicleCategory VehicleCategory
        {
            get => _vehicleCategory;
            set
            {
                _vehicleCategory = value;
                RaisePropertyChanged(() => VehicleCategory);
            }
        }

        /// <summary>
        /// Taken from the vehicle's category in InitializeAsync; false when the vehicle has no
        /// category or the category is not found.
        /// </summary>
        private bool _allowManualDeviceInput;
        public bool AllowManualDeviceInput
        {
            get => _allowManualDeviceInput;
            set
            {
                _allowManualDeviceInput = value;
                RaisePropertyChanged(() => AllowManualDeviceInput);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command property builds a new Command on every read. Clearing a filter goes through
        /// its setter, so the search restarts from page 1 without the removed criterion.
        /// </summary>
        public ICommand OnRemoveMake => new Command(() => { SelectedMake = null; });
        public ICommand OnRemoveSize => new Command(() => { SelectedSize = null; });
        public ICommand OnRemovePattern => new Command(() => { SelectedPattern = null; });
        public ICommand OnRemoveSiteType => new Command(() => { SelectedSiteType = null; });
        public ICommand OnRemoveSite => new Command(() => { SelectedSiteFilter = null; });
        public ICommand OnRemoveFleet => new Command(() => { SelectedFleetFilter = null; });
        public ICommand OnRemoveVehicleCategory => new Command(() => { SelectedVehicleCategory = null; });
        public ICommand OnRemoveVehicle => new Command(() => { SelectedVehicleFilter = null; });
        /// <summary>
        /// Search and refresh do the same thing: discard the shown items and load page 1 with the
        /// current filters.
        /// </summary>
        public ICommand OnSearch => new Command(() => SetFilter());
        public ICommand OnRefresh => new Command(() => SetFilter());
        public ICommand OnSave => new Command(async () => await Save());
        public ICommand OnAddObservationTask => new Command(AddObservationTask);
        /// <summary>
        /// The view passes the row to remove as the command parameter.
        /// </summary>
        public ICommand OnRemoveObservationTask => new Command<TyreObservation>(RemoveObservationTask);
        #endregion

        #region IN/OUT
        private readonly ITyreService _tyreService;
        private readonly ISettingsService _settingsService;
        private readonly IDialogService _dialogService;
        private readonly ISizeService _sizeService;
        private readonly ILocationService _locationService;
        private readonly IBluetoothScanner _bluetoothScanner;
        private readonly IObservationService _observationService;
        private readonly IActionService _actionService;
        private readonly IObservationTypeService _observationTypeService;
        private readonly IAudioManager _audioManager;
        private readonly IMakeService _makeService;
        private readonly IPatternService _patternService;
        private readonly ISiteTypesService _siteTypesService;
        private readonly ISitesService _sitesService;
        private readonly IVehicleService _vehicleService;
        private readonly IFleetService _fleetService;
        private readonly IVehicleCategoryService _vehicleCategoryService;
        /// <summary>
        /// Set for the length of a Save call so a second tap while AddTyreCard is awaited returns
        /// immediately.
        /// </summary>
        private bool Saving;
        /// <summary>
        /// Shared by every GetSelectionData call; each new call cancels the previous token and
        /// installs its own, so only the newest search writes results.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Last successfully loaded page per picker mode. LoadNext compares its Total with
        /// DisplaySelection.Count, and while it is null no further page is requested.
        /// </summary>
        private PagedResult<TyreOverview> pageResultTyres;
        private PagedResult<Site> pageResultSites;
        private PagedResult<VehicleOverview> pageResultVehicles;

        public InspectionViewModel(IAudioManager audioManager, IBluetoothScanner bluetoothScanner, ILocationService locationService,
            ISizeService sizeService, ITyreService tyreService, ISettingsService settingsService, IDialogService dialogService, IObservationService observationService, IActionService actionService, IObservationTypeService observationTypeService, IMakeService makeService, IPatternService patternService, ISiteTypesService siteTypesService, ISitesService sitesService, IVehicleService vehicleService, IVehicleCategoryService vehicleCategoryService, IFleetService fleetsService)
        {
            _tyreService = tyreService;
            _settingsService = settingsService;
            _dialogService = dialogService;
            _sizeService = sizeService;
            _locationService = locationService;
            _observationService = observationService;
            _actionService = actionService;
            _observationTypeService = observationTypeService;
            _bluetoothScanner = bluetoothScanner;
            _audioManager = audioManager;
            _makeService = makeService;
            _patternService = patternService;
            _siteTypesService = siteTypesService;
            _sitesService = sitesService;
            _vehicleService = vehicleService;
            _fleetService = fleetsService;
            _vehicleCategoryService = vehicleCategoryService;
            // Subscribed here and removed in UnloadAsync, so scan events are handled from
            // construction on, not only after InitializeAsync.
            _bluetoothScanner.OnReceive += _bluetoothScanner_OnReceive;
            // Writing the field skips the setter's CalcCanSave, which would read
            // InspectionNavigation before any navigation data exists.
            _tyreObservations = new ObservableCollection<TyreObservation>();
            DisplaySelection = new DisplaySelection();
            _tyreObservations.CollectionChanged += (_,e) => CalcCanSave();
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Must come first: the Odometer and MountType setters below trigger CalcCanSave and
            // CalcFormLayout, and IsSaveable reads InspectionNavigation.Type. navigationData of
            // another type leaves this null and the next line throws.
            InspectionNavigation = navigationData as InspectionNavigation;
            MountType = InspectionNavigation.Type;

            CanSave = false;
            PressurePercentage = 0;
            Odometer = "0";

            // Filters are cleared through their fields, not their setters, so no SetFilter load or
            // change notification fires while the screen is being set up.
            _selectedMake = null;
            _selectedSize = null;
            _selectedPattern = null;
            _selectedSiteType = null;
            _selectedSiteFilter = null;
            _selectedFleetFilter = null;
            _selectedVehicleFilter = null;
            _selectedVehicleCategory = null;

            // The vehicle's O_Odometer in text form when present; otherwise the "0" set above
            // stays.
            if (InspectionNavigation.Vehicle != null && InspectionNavigation.Vehicle.O_Odometer != null)
            {
                Odometer = InspectionNavigation.Vehicle.O_Odometer != null ? $"{InspectionNavigation.Vehicle.O_Odometer}" : "0";
            }
             
            // A failed parse leaves odometerint at 0, so Hours and Minutes both become "0".
            int.TryParse(Odometer, out var odometerint);

            Hours = (odometerint/ 60).ToString();
            Minutes = (odometerint % 60).ToString();
            // Null when the navigation has no axle, which makes the Pressure setter report a null
            // percentage.
            RecommendedPressure = InspectionNavigation.Axle?.RecommendedPressure;
      
            TyrePositionId = InspectionNavigation.TyrePositionId;
            SiteId = InspectionNavigation.SiteId;
            VehicleId = InspectionNavigation.VehicleId;
            Vehicle = InspectionNavigation.Vehicle;
            Title = getTitle();
            Date = DateTime.Now;

            // The lookup lists must be loaded before the category match below and before the size
            // preselection in Mounting mode.
            await GetData();
     
            if (Vehicle?.VehicleCategoryId != null && VehicleCategories != null)
            {
                VehicleCategory = VehicleCategories.FirstOrDefault(a => a.Id == Vehicle.VehicleCategoryId);
                AllowManualDeviceInput = VehicleCategory?.AllowManualDeviceInput ?? false;
            }
            else
            {
                AllowManualDeviceInput = false;
            }

            // A tyre passed in by the navigation is preselected, which hides the picker in
            // Mounting mode.
            SelectedTyre = InspectionNavigation.Tyre;
            switch (MountType)
            {
                case MountType.Mounting:
                    // Preselects the size that matches the axle's SizeId. On a first
                    // initialization initialized is still false, so the setter's own SetFilter
                    // returns early; a load it does start is cancelled by SetFilter(true) below.
                    if ((Sizes != null))
                    SelectedSize = Sizes.FirstOrDefault(x => x.Id == InspectionNavigation.Axle.SizeId);

                    initialized = false;

                    // SetFilter(true) bypasses the initialized check, and since it is async void
                    // InitializeAsync continues without waiting for the first page. Only after
                    // initialized becomes true do later filter changes and LoadNext take effect.
                    SetFilter(true);

                    initialized = true;
                    break;
                case MountType.RemovingToSite:
                case MountType.MovingToSite:
                case MountType.MovingToSpare:
                    initialized = false;
                    SetFilter(true);
                    initialized = true;
                    break;
                case MountType.RemovingToSpare:
                    // No picker in this mode: the target is fixed to the navigation's vehicle with
                    // only its Id filled in, which satisfies IsSaveable and is sent as the card's
                    // vehicle.
                    SelectedVehicle = new VehicleOverview
                    {
                        Id = InspectionNavigation.VehicleId.Value
                    };
                    break;
            }

            // Runs after the selections above so the picker's visibility reflects them.
            CalcShowSelector();

            await base.InitializeAsync(navigationData);
        }


        /// <summary>
        /// Screen title per mode; any value outside the listed ones gives "Invalid".
        /// </summary>
        private string getTitle()
        {
            switch (MountType)
            {
                case MountType.Inspecting:
                    return "Inspecting";
                case MountType.Mounting:
                    return "Mounting";
                case MountType.MovingToSite:
                    return "Move to site";
                case MountType.MovingToSpare:
                    return "Move to spare";
                case MountType.RemovingToSite:
                    return "Remove to site";
                case MountType.RemovingToSpare:
                    return "Remove to spare";
                case MountType.Rotating:
                    return "Rotating";
                default:
                    return "Invalid";
            }
        }

        /// <summary>
        /// Current 1-based page, reset to 1 by SetFilter and advanced by LoadNext; each request
        /// asks for pageSize items.
        /// </summary>
        private int page = 1;
        private readonly int pageSize = 10;
        /// <summary>
        /// Restarts the picker search for the current mode and filters. overide lets
        /// InitializeAsync run the first search before initialized is set; every other caller is
        /// ignored until then.
        /// </summary>
        public async void SetFilter(bool overide = false)
        {
            if (!overide && !initialized)
                return;

            IsBusy = true;

            page = 1;

            // A fresh collection is bound so items from the previous filter never mix with new
            // results.
            DisplaySelection = new DisplaySelection();
            // GetSelectionData returns true only when a newer load cancelled this one; that load
            // then owns IsBusy, so it is cleared here on every other outcome.
            if (!await GetSelectionData())
                IsBusy = false;
        }

        /// <summary>
        /// Called as the picker nears its end. It is skipped before initialization, while a
        /// SetFilter load holds IsBusy and while a page is loading. A page is requested only while
        /// the server's Total exceeds the items shown. Example: Total 23 with 20 shown loads page
        /// 3, and 23 shown stops. A page that did not load is requested again the next time.
        /// IsPaging blocks saving while the page loads.
        /// </summary>
        public async Task LoadNext()
        {
            if (!initialized)
                return;

            if (IsBusy || IsPaging)
                return;

            // Only the three picker modes page; inspecting, rotating and removing to spare do
            // nothing here.
            switch (InspectionNavigation.Type)
            {
                case MountType.Mounting:
                    if (pageResultTyres != null && pageResultTyres.Total > DisplaySelection.Count)
                    {
                        IsPaging = true;
                        var lastResult = pageResultTyres;
                        page++;
                        // The page is stepped back only when the load failed (false) and no other
                        // load stored a newer result meanwhile. A true result means a newer
                        // SetFilter cancelled this request after resetting page to 1, so page is
                        // left alone.
                        if (!await GetSelectionData() && pageResultTyres == lastResult)
                            page--;
                        IsPaging = false;
                    }
                    break;
                case MountType.RemovingToSite:
                case MountType.MovingToSite:
                    if (pageResultSites != null && pageResultSites.Total > DisplaySelection.Count)
                    {
                        IsPaging = true;
                        var lastResult = pageResultSites;
                        page++;
                        if (!await GetSelectionData() && pageResultSites == lastResult)
                            page--;
                        IsPaging = false;
                    }
                    break;
                case MountType.MovingToSpare:
                    if (pageResultVehicles != null && pageResultVehicles.Total > DisplaySelection.Count)
                    {
                        IsPaging = true;
                        var lastResult = pageResultVehicles;
                        page++;
                        if (!await GetSelectionData() && pageResultVehicles == lastResult)
                            page--;
                        IsPaging = false;
                    }
                    break;
            }
        }


        /// <summary>
        /// Loads the lookup lists the current mode needs and keeps LoadingData true until every one
        /// has finished, which holds CanSave at false.
        /// </summary>
        public async Task GetData()
        {
            LoadingData = true;

            var dataTasks = new List<Task>
            {
                 GetVehicleCategories()
            };

            // Observation lists are not loaded in the two moving modes, so Observations stays null
            // there.
            if (InspectionNavigation.Type != MountType.MovingToSpare && InspectionNavigation.Type != MountType.MovingToSite)
            {
                dataTasks.Add(GetObservations());
                dataTasks.Add(GetObservationTypes());
            }

            switch (InspectionNavigation.Type)
            {
                case MountType.Mounting:
                    dataTasks.Add(GetMakes());
                    dataTasks.Add(GetPatterns());
                    dataTasks.Add(GetSizes());
                    dataTasks.Add(GetSites());
                    dataTasks.Add(GetVehicles());
                    break;
                case MountType.RemovingToSite:
                case MountType.MovingToSite:
                    dataTasks.Add(GetSiteTypes());
                    break;
                case MountType.MovingToSpare:
                    dataTasks.Add(GetFleets());
                    break;
            }

            // The loaders run concurrently, and each writes a different property.
            await Task.WhenAll(dataTasks);

            LoadingData = false;
        }

        /// <summary>
        /// Loads the full vehicle list for the Mounting vehicle filter. A failed call leaves
        /// Vehicles null without an alert, so the next GetData tries again.
        /// </summary>
        private async Task GetVehicles()
        {
            if (Vehicles == null)
            {
                var vehicleResult = await _vehicleService.GetVehiclesOverviewAsync(_settingsService.AuthAccessToken);
                if (vehicleResult.IsSuccess)
                    Vehicles = new ObservableCollection<VehicleOverview>(vehicleResult.Data.Data
                        .OrderBy(x => x.Name)
                        .ThenBy(x => x.Registration)
                        .Select(x =>
                        {
                            // Rows are sorted on the original Name first and then renamed in
                            // place, e.g. Name "Truck 4" with Registration "AB12" becomes "Truck
                            // 4- AB12".
                            x.Name = $"{x.Name}- {x.Registration}";
                            return x;
                        })
                        .ToList());
            }
        }

        /// <summary>
        /// Sizes sorted by name; a failed call leaves the list null for the next GetData to retry,
        /// with no alert.
        /// </summary>
        private async Task GetSizes()
        {
            if (Sizes == null)
            {
                var sizeResult = await _sizeService.GetSizes(_settingsService.AuthAccessToken);
                if (sizeResult.IsSuccess)
                    Sizes = new ObservableCollection<Size>(sizeResult.Data.OrderBy(x => x.Name));

            }
        }

        /// <summary>
        /// Makes sorted by name; a failure leaves the list null, with no alert.
        /// </summary>
        private async Task GetMakes()
        {
            if (Makes == null)
            {
                var makeResult = await _makeService.GetMakes(_settingsService.AuthAccessToken);
                if (makeResult.IsSuccess)
                    Makes = new ObservableCollection<Make>(makeResult.Data.OrderBy(x => x.Name));

            }
        }

        private async Task GetPatterns()
        {
            if (Patterns == null)
            {
                var patternResult = await _patternService.GetPatterns(_settingsService.AuthAccessToken);
                if (patternResult.IsSuccess)
                    Patterns = new ObservableCollection<Pattern>(
                        patternResult.Data
                            .OrderBy(x => x.Make.Name)
                            .ThenBy(x => x.Name)
                            .Select(x =>
                            {
                                // Sorting by make and then pattern happens before this rename,
                                // which prefixes the make's name, e.g. make "Alpha" and pattern
                                // "R2" become "Alpha R2".
                                x.Name = $"{x.Make.Name} {x.Name}";
                                return x;
                            })
                            .ToList());

            }
        }

        /// <summary>
        /// Fleets sorted by name for the vehicle search filter; a failure leaves the list null,
        /// with no alert.
        /// </summary>
        private async Task GetFleets()
        {
            if (Fleets == null)
            {
                var fleetResult = await _fleetService.GetFleets(_settingsService.AuthAccessToken);
                if (fleetResult.IsSuccess)
                    Fleets = new ObservableCollection<Fleet>(fleetResult.Data.OrderBy(x => x.Name));

            }
        }

        /// <summary>
        /// Uses the categories cached on the service, fetching them only when the service holds
        /// none, and shares that same collection. If the fetch leaves the service list null,
        /// VehicleCategories stays null and is retried on the next GetData.
        /// </summary>
        private async Task GetVehicleCategories()
        {
            if (VehicleCategories == null)
            {
                if (_vehicleCategoryService.VehicleCategories == null)
                    await _vehicleCategoryService.GetAll(_settingsService.AuthAccessToken);

                VehicleCategories = _vehicleCategoryService.VehicleCategories;
            }
        }

        /// <summary>
        /// Called by the setters of the inputs IsSaveable reads and whenever rows are added to or
        /// removed from TyreObservations.
        /// </summary>
        public void CalcCanSave()
        {
            CanSave = IsSaveable();
        }

        /// <summary>
        /// Checks run in order: no lookup or page load in progress, the selection the mode needs,
        /// the odometer input for the vehicle's metric, and an action on every observation row.
        /// Inspecting and Rotating need no selection.
        /// </summary>
        private bool IsSaveable()
        {
            if (LoadingData)
                return false;

            if (IsPaging)
                return false;

            switch (InspectionNavigation.Type)
            {
                case MountType.Mounting:
                    if (SelectedTyre == null)
                        return false;
                    break;
                case MountType.RemovingToSite:
                case MountType.MovingToSite:
                    if (SelectedSite == null)
                        return false;
                    break;
                case MountType.RemovingToSpare:
                case MountType.MovingToSpare:
                    if (SelectedVehicle == null)
                        return false;
                    break;
            }

            // A vehicle with no OdometerMetric, or no vehicle at all, counts as distance-based.
            // Only emptiness is checked: text such as "abc" passes and becomes null (Odometer) or
            // 0 (Hours, Minutes) in Save.
            if (Vehicle == null || Vehicle.OdometerMetric == null || Vehicle.OdometerMetric == OdometerMetric.Distance)
            {
                if (string.IsNullOrEmpty(Odometer))
                    return false;
            }
            else
            {
                if (string.IsNullOrEmpty(Hours) || string.IsNullOrEmpty(Minutes))
                    return false;
            }

            // Every observation row needs an action chosen; an empty list passes.
            if (TyreObservations != null)
            {
                if (TyreObservations.FirstOrDefault(x => !x.ObservationActionId.HasValue) != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// RemovingToSpare falls to the default because its vehicle is fixed in InitializeAsync;
        /// Inspecting and Rotating have no picker at all.
        /// </summary>
        public void CalcShowSelector()
        {
            switch (MountType)
            {
                case MountType.Mounting:
                    ShowSelector = SelectedTyre == null;
                    break;
                case MountType.MovingToSite:
                    ShowSelector = SelectedSite == null;
                    break;
                case MountType.MovingToSpare:
                    ShowSelector = SelectedVehicle == null;
                    break;
                case MountType.RemovingToSite:
                    ShowSelector = SelectedSite == null;
                    break;
                default:
                    ShowSelector = false;
                    break;
            }
        }

        /// <summary>
        /// IsMoving covers the two moving modes only; the removing modes count as neither moving
        /// nor inspecting.
        /// </summary>
        public void CalcFormLayout()
        {
            IsInspecting = MountType == MountType.Inspecting;
            IsMoving = MountType == MountType.MovingToSite || MountType == MountType.MovingToSpare;
        }

        /// <summary>
        /// Removing the handler stops scanner readings from reaching this instance once the page
        /// unloads.
        /// </summary>
        public override Task UnloadAsync()
        {
            _bluetoothScanner.OnReceive -= _bluetoothScanner_OnReceive;
            return base.UnloadAsync();
        }

        /// <summary>
        /// Loaded once per instance; on failure the list stays null and an alert is awaited, which
        /// keeps GetData, and LoadingData, waiting until it closes.
        /// </summary>
        private async Task GetObservationTypes()
        {
            {
                if (ObservationTypes == null)
                {
                    var observationResult =
                        await _observationTypeService.GetObservationTypes(_settingsService.AuthAccessToken);
                    if (observationResult.IsSuccess)
                    {
                        ObservationTypes = observationResult.Data;
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync("Please wait a few minutes and try again.",
                            "Service unavailable", "Close");
                    }
                }
            }
        }

        /// <summary>
        /// Site types for the to-site search filter; a failure shows the same alert and leaves the
        /// list null.
        /// </summary>
        private async Task GetSiteTypes()
        {
            if (SiteTypes == null)
            {
                var siteTypeResult =
                    await _siteTypesService.GetSiteTypes(_settingsService.AuthAccessToken);
                if (siteTypeResult.IsSuccess)
                {
                    SiteTypes = siteTypeResult.Data;
                }
                else
                {
                    await DialogService.ShowAlertAsync("Please wait a few minutes and try again.",
                        "Service unavailable", "Close");
                }
            }
        }

        /// <summary>
        /// Sites sorted by name for the Mounting site filter; a failure alerts and leaves the list
        /// null.
        /// </summary>
        private async Task GetSites()
        {
            if (Sites == null)
            {
                var sitesResult = await _sitesService.GetSites(_settingsService.AuthAccessToken, sortOrder: SortOrders.NameAsc);
                if (sitesResult.IsSuccess)
                {
                    Sites = new ObservableCollection<Site>(sitesResult.Data.Data);
                }
                else
                {
                    await DialogService.ShowAlertAsync("Please wait a few minutes and try again.",
                        "Service unavailable", "Close");
                }
            }
        }

        /// <summary>
        /// Only active observations are kept; each new observation row is built from this list.
        /// </summary>
        private async Task GetObservations()
        {
            if (Observations == null)
            {
                var observationResult =
                    await _observationService.GetObservations(_settingsService.AuthAccessToken);
                if (observationResult.IsSuccess)
                {
                    Observations =
                        new ObservableCollection<Observation>(observationResult.Data.Where(x => x.IsActive));
                }
                else
                {
                    await DialogService.ShowAlertAsync("Please wait a few minutes and try again.",
                        "Service unavailable", "Close");
                }
            }
        }

        /// <summary>
        /// Builds and sends one TyreCard for the current mode, then calls the navigation's callback
        /// on success or shows the server's message on failure.
        /// </summary>
        private async Task Save()
        {

            if (Saving)
                return;

            Saving = true;


            ShowProgress("Saving...");

            int? odometer;

            // Same metric rule as IsSaveable: hours and minutes only for a vehicle with a
            // non-Distance OdometerMetric.
            if (Vehicle != null && Vehicle.OdometerMetric != null &&
                Vehicle.OdometerMetric != OdometerMetric.Distance)
            {
                var hoursint = TryParseNullableInt(Hours);
                var minutesint = TryParseNullableInt(Minutes);
                // Missing or unparseable parts count as 0, e.g. Hours "2" and Minutes "" give 120.
                odometer = (hoursint.GetValueOrDefault() * 60) + minutesint.GetValueOrDefault();
            }
            else
            {
                odometer = TryParseNullableInt(Odometer);
            }


            // Comma and dot decimals are both accepted; blank or unparseable readings are sent as
            // null.
            var inner = TryParseNullableDouble(TreadInner);
            var outer = TryParseNullableDouble(TreadOuter);
            var center = TryParseNullableDouble(TreadCenter);
            var pressure = TryParseNullableDouble(Pressure);
            #region SaveChanges

            // TyreObservations is copied to a list for the card, and SelectedSite and
            // SelectedVehicle are sent as null Ids when not picked.
            var response = await _locationService.AddTyreCard(new TyreCard(SelectedTyre.LifeId.Value, MountType, Date, odometer, inner, center, outer, pressure, TyreObservations.ToList(), TyrePositionId, SelectedSite?.Id, SelectedVehicle?.Id, Note), _settingsService.AuthAccessToken);

            #endregion

            HideProgress();

            if (response.IsSuccess)
                InspectionNavigation.ChangesSavedCallback();
            else
                await DialogService.ShowAlertAsync(response.Message, "Could not save", "Close");

            // Cleared after both the success and failure paths so a later Save can run.
            Saving = false;

        }

        /// <summary>
        /// Handles one scanner reading: text containing "T" is a tread depth and text containing
        /// "P" is a pressure.
        /// </summary>
        private void _bluetoothScanner_OnReceive(object o, ReceiveArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                // Tested before "P", so data containing both letters counts as tread. Every "T" is
                // removed, e.g. "T5.2" gives "5.2".
                if (e.Data.Contains("T"))
                {
                    var tread = e.Data.Replace("T", "");

                    if (string.IsNullOrEmpty(TreadInner))
                        TreadInner = tread;
                    else if (string.IsNullOrEmpty(TreadCenter))
                        TreadCenter = tread;
                    else if (string.IsNullOrEmpty(TreadOuter))
                        TreadOuter = tread;
                    else
                    {
                        // With all three already filled, a new reading clears them and is itself
                        // discarded, so the next reading starts again at inner.
                        TreadOuter = null;
                        TreadInner = null;
                        TreadCenter = null;
                    }
                }
                else if (e.Data.Contains("P"))
                {
                    // Going through the Pressure setter recomputes PressurePercentage.
                    var pressure = e.Data.Replace("P", "");

                    Pressure= pressure;
                }
            }

            // Sound and vibration run for every event, including empty data or data with neither
            // letter.
            _audioManager.PlaySound(Sound.ScanBeep);
            Plugin.Vibrate.CrossVibrate.Current.Vibration();
        }

        /// <summary>
        /// False until InitializeAsync has started the first search; SetFilter without overide and
        /// LoadNext return early while it is false.
        /// </summary>
        private bool initialized;

        #endregion


        #region Data

        /// <summary>
        /// Requests one page for the current mode and adds its new items to DisplaySelection.
        /// Returns true only when a newer call cancelled this one; failures, other modes and
        /// completed loads return false.
        /// </summary>
        private async Task<bool> GetSelectionData()
        {
            if (cts != null)
            {
                cts.Cancel();
            }

            // The local copy ties this call to its own token even after a newer call overwrites
            // cts.
            var tokenSource = cts = new CancellationTokenSource();

            try
            {
                switch (InspectionNavigation.Type)
                {
                    case MountType.RemovingToSite:
                    case MountType.MovingToSite:

                        // Sends the query, site type, active-only flag, name order and the
                        // navigation's SiteId as a one-element list when set.
                        var sitesResult = await _sitesService.GetSites(_settingsService.AuthAccessToken, page, pageSize,
                            Query, SelectedSiteType?.Id, true, SortOrders.NameAsc, SiteId == null ? null : new List<int>{ SiteId.Value}, cancellationToken: tokenSource.Token);

                        // Checked right after the await so a superseded request writes nothing.
                        if (tokenSource.IsCancellationRequested)
                            return true;

                        // On failure the previous page result and the shown items stay as they
                        // were.
                        if (!sitesResult.IsSuccess)
                            break;

                        // Stored only on success; its Total drives LoadNext.
                        pageResultSites = sitesResult.Data;

                        foreach (var site in sitesResult.Data.Data)
                        {
                            if (DisplaySelection.FirstOrDefault(x => ((dynamic)x).Id == site.Id) == null) //Needed for paging to know offset
                                DisplaySelection.Add(site);
                        }

                        break;
                    case MountType.MovingToSpare:

                        // Sends the query, fleet and category filters, active-only flag and the
                        // navigation's VehicleId as a one-element list when set.
                        var vehicleResult = await _vehicleService.GetVehiclesOverviewAsync(_settingsService.AuthAccessToken, page, pageSize,
                            Query, SelectedFleetFilter?.Id, true, null, _selectedVehicleCategory?.Id, VehicleId == null ? null : new List<int> { VehicleId.Value }, cancellationToken: tokenSource.Token);

                        if (tokenSource.IsCancellationRequested)
                            return true;

                        if (!vehicleResult.IsSuccess)
                            break;

                        pageResultVehicles = vehicleResult.Data;

                        foreach (var vehicle in vehicleResult.Data.Data)
                        {
                            if (DisplaySelection.FirstOrDefault(x => ((dynamic)x).Id == vehicle.Id) == null) //Needed for paging to know offset
                            {
                                // Each new vehicle takes its category's image when the category is
                                // found in VehicleCategories.
                                if (vehicle.VehicleCategoryId != null)
                                {
                                    var category = VehicleCategories.FirstOrDefault(a => a.Id == vehicle.VehicleCategoryId);
                                    if (category != null)
                                        vehicle.Image = category.Image;
                                }

                                DisplaySelection.Add(vehicle);
                            }
                        }
                        break;
                    case MountType.Mounting://Tyre
                        // SelectedMake's Id is sent as casingId; pattern, size, vehicle and site
                        // filters are sent as given, with active tyres only.
                        var tyreResult = await _tyreService.GetTyresOverview(_settingsService.AuthAccessToken, page, pageSize, search: Query, casingId: SelectedMake?.Id, patternId: SelectedPattern?.Id, sizeId: SelectedSize?.Id, vehicleId: SelectedVehicleFilter?.Id, active: true, siteId: SelectedSiteFilter?.Id, cancellationToken: tokenSource.Token);

                        if (tokenSource.IsCancellationRequested)
                            return true;

                        if (!tyreResult.IsSuccess)
                            break;

                        pageResultTyres = tyreResult.Data;

                        foreach (var tyre in tyreResult.Data.Data)
                        {
                            if (DisplaySelection.FirstOrDefault(x => ((dynamic)x).Id == tyre.Id) == null) //Needed for paging to know offset
                                DisplaySelection.Add(tyre);
                        }

                        break;
                    // These modes have no picker, so nothing is requested and false is returned.
                    case MountType.Inspecting:
                    case MountType.Rotating:
                    case MountType.RemovingToSpare: break;
                }
            }
            catch (TaskCanceledException)
            {
                // Counts as superseded only if this call's own token was cancelled; otherwise
                // false is returned and callers treat it as a failed load.
                return tokenSource.IsCancellationRequested;
            }

            return false;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Uses int.TryParse with the current culture, so "12.5" or empty text gives null.
        /// </summary>
        public int? TryParseNullableInt(string val)
        {
            if (!int.TryParse(val, out int outValue))
                return null;
            return outValue;
        }

        public double? TryParseNullableDouble(string val)
        {
            // Commas become dots before parsing with the invariant culture, so "7,5" and "7.5"
            // both give 7.5. Text with both, such as "1,234.5", becomes "1.234.5" and gives null;
            // null input gives null.
            val = val?.Replace(',', '.');

            var result = double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out double dValue);
            if (!result)
                return null;
            return dValue;
        }

        /// <summary>
        /// The new row starts without an action, so CanSave stays false until one is chosen; the
        /// row is built from the Observations loaded in GetData.
        /// </summary>
        public void AddObservationTask()
        {
            TyreObservations.Add(new TyreObservation(Observations));
        }

        /// <summary>
        /// Removing a row can re-enable saving when it was the only one without an action.
        /// </summary>
        public void RemoveObservationTask(TyreObservation tyreObservation)
        {
            TyreObservations.Remove(tyreObservation);
        }
        #endregion


    }
}
