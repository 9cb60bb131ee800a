/*
 * Shows one tyre position on a vehicle. It takes a navigation payload, works out tread and
 * pressure figures from the mounted tyre's last inspection, and loads that tyre's observations in
 * the background. Each of the four commands opens InspectionViewModel with a MountType naming the
 * action. TirePosition, Vehicle, Axle and Tyre are set in InitializeAsync and read by every
 * command, so InitializeAsync must run before any command is used. After the inspection screen
 * saves, ChangesSavedCallback returns to the vehicle screen and trims the back stack.
 */
using Acr.UserDialogs;
using GarroVia.Core.Common;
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
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class TirePositionViewModel : ViewModelBase
    {
        private TirePosition _tirePosition;
        private Models.Vehicle.Vehicle _vehicle;
        private Axle _axle;
        private TyreOverview _tyre;
        private double? _treadAverage;
        private double? _treadMin;
        /// <summary>
        /// Pressure as a percentage of the axle's recommended pressure, rounded to a whole number
        /// in InitializeAsync.
        /// </summary>
        private int _preasure;
        private bool _loadingObservations;
        private ObservableCollection<TyreObservation> _tyreObservations;

        private readonly IMakeService _makeService;
        private readonly IPatternService _patternService;
        private readonly ISizeService _sizeService;
        private readonly ISettingsService _settingsService;
        private readonly ITyreService _tyreService;
        private readonly IDialogService _dialogService;
        private readonly IVehicleService _vehicleService;
        private readonly ITyreObservationService _tyreObservationService;

        public TirePosition TirePosition
        {
            get { return _tirePosition; }
            set
            {
                _tirePosition = value;
                RaisePropertyChanged(() => TirePosition);
            }
        }

        public Models.Vehicle.Vehicle Vehicle
        {
            get { return _vehicle; }
            set
            {
                _vehicle = value;
                RaisePropertyChanged(() => Vehicle);
            }
        }

        public Axle Axle
        {
            get { return _axle; }
            set
            {
                _axle = value;
                RaisePropertyChanged(() => Axle);
            }
        }

        public TyreOverview Tyre
        {
            get { return _tyre; }
            set
            {
                _tyre = value;
                RaisePropertyChanged(() => Tyre);
            }
        }

        public double? TreadAverage
        {
            get { return _treadAverage; }
            set
            {
                _treadAverage = value;
                RaisePropertyChanged(() => TreadAverage);
            }
        }

        public double? TreadMin
        {
            get { return _treadMin; }
            set
            {
                _treadMin = value;
                RaisePropertyChanged(() => TreadMin);
            }
        }

        public int Preasure
        {
            get { return _preasure; }
            set
            {
                _preasure = value;
                RaisePropertyChanged(() => Preasure);
            }
        }

        public bool LoadingObservations
        {
            get { return _loadingObservations; }
            set
            {
                _loadingObservations = value;
                RaisePropertyChanged(() => LoadingObservations);
            }
        }

        public ObservableCollection<TyreObservation> TyreObservations
        {
            get { return _tyreObservations; }
            set
            {
                _tyreObservations = value;
                RaisePropertyChanged(() => TyreObservations);
            }
        }

        /// <summary>
        /// The permission is checked again on every read and is never cached.
        /// </summary>
        public bool CanInspectVehicles
        {
            get => _settingsService.HasPermission("vehicles.inspect");
        }

        /// <summary>
        /// Every read of these command properties builds a new Command instance around the matching
        /// private method.
        /// </summary>
        public ICommand OnMount => new Command(async () => await Mount());

        public ICommand OnRemoveToSite => new Command(async () => await RemoveToSite());

        public ICommand OnRemoveToSpare => new Command(async () => await RemoveToSpare());

        public ICommand OnInspect => new Command(async () => await Inspect());

        public TirePositionViewModel(IVehicleService vehicleService, IDialogService dialogService, ITyreService tyreService, ISettingsService settingsService, IMakeService makeService, IPatternService patternService, ISizeService sizeService, ITyreObservationService tyreObservationService)
        {
            _vehicleService = vehicleService;
            _dialogService = dialogService;
            _settingsService = settingsService;
            _tyreService = tyreService;
            _makeService = makeService;
            _patternService = patternService;
            _sizeService = sizeService;
            _tyreObservationService = tyreObservationService;
        }

        /// <summary>
        /// navigationData must be a TirePositionNavigation, because the "as" cast gives null for
        /// any other type and the next line dereferences the result.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            var navigation = navigationData as TirePositionNavigation;
            TirePosition = navigation.TirePosition;
            Vehicle = navigation.Vehicle;
            // Axle stays null when no axle on the vehicle has the position's AxleId, and the
            // pressure calculation below reads Axle.RecommendedPressure.
            Axle = Vehicle.Axles.FirstOrDefault(x => x.Id == TirePosition.AxleId);

            IsBusy = true;

            // For an empty position, Tyre, the tread figures and the pressure keep their previous
            // values, and no observations are loaded.
            if (TirePosition.CurrentLocation != null)
            {
                Tyre = navigation.Tyre;
                TyreInspection inspection = TirePosition.CurrentLocation.LastInspection;
                // Adding nullable doubles gives null if any reading is null, and GetValueOrDefault
                // then turns the average into 0. For example, 4.0 + 5.0 + 6.5 = 15.5, and 15.5 / 3
                // = 5.166, which rounds to 5.2.
                var treadTotal = inspection.TreadInner + inspection.TreadCenter + inspection.TreadOuter;
                var divider = 3;

                TreadAverage = Math.Round((treadTotal / divider).GetValueOrDefault(), 1);

                var treadReadings = new List<double?>() { inspection.TreadCenter, inspection.TreadInner, inspection.TreadOuter };

                // LINQ Min over nullable doubles skips nulls, so {null, 3.2, 4.1} gives 3.2. It
                // returns null only when all three readings are null, and that becomes 0.
                TreadMin = treadReadings.Min().GetValueOrDefault();
                // A missing reading counts as 0. For example, a reading of 90 against a
                // recommended 120 gives 90 / 120 * 100 = 75.
                Preasure = (int)Math.Round(inspection.Preasure.GetValueOrDefault() / Axle.RecommendedPressure * 100, 0);

                // This call is not awaited, so IsBusy turns false before the observations arrive.
                // LoadingObservations tracks that load separately.
                GetTyreObservations();
            }

            IsBusy = false;

            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Any exception from the search is
        /// swallowed, and LoadingObservations is reset on every path.
        /// </summary>
        private async void GetTyreObservations()
        {
            LoadingObservations = true;

            try
            {
                // Only the current tyre's id is used as a filter, and all other criteria are left
                // null.
                var observationResponse = await _tyreObservationService.Search(null, null, null, null, null, false, new List<int> { Tyre.Id }, _settingsService.AuthAccessToken);

                // An unsuccessful response leaves TyreObservations as it was, which is null if
                // nothing was ever loaded.
                if (observationResponse.IsSuccess)
                {
                    TyreObservations = new ObservableCollection<TyreObservation>(observationResponse.Data.Data);
                }
            }
            catch (Exception)
            {

            }

            LoadingObservations = false;
        }

        private async Task RemoveToSite()
        {
            // Choosing Cancel ends the method without navigating.
            var canRemove = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to remove this tyre?", "Remove tyre", "Continue", "Cancel");

            if (canRemove)
            {
                // The site removal payload carries the position id but not VehicleId, unlike the
                // spare removal below.
                await NavigationService.NavigateToAsync<InspectionViewModel>(new InspectionNavigation()
                {
                    Vehicle = Vehicle,
                    Axle = Axle,
                    Type = MountType.RemovingToSite,
                    Tyre = Tyre,
                    TyrePositionId = TirePosition.Id,
                    ChangesSavedCallback = ChangesSavedCallback
                });
            }
        }

        private async Task RemoveToSpare()
        {
            // This uses the same confirmation as the site removal, and only the MountType and the
            // extra VehicleId differ.
            var canRemove = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to remove this tyre?", "Remove tyre", "Continue", "Cancel");

            if (canRemove)
            {
                await NavigationService.NavigateToAsync<InspectionViewModel>(new InspectionNavigation()
                {
                    TyrePositionId = TirePosition.Id,
                    Vehicle = Vehicle,
                    VehicleId = Vehicle.Id,
                    Axle = Axle,
                    Type = MountType.RemovingToSpare,
                    Tyre = Tyre,
                    ChangesSavedCallback = ChangesSavedCallback
                });
            }
        }

        private async Task Inspect()
        {
            // An inspection asks for no confirmation and sends no TyrePositionId, so the
            // inspection screen relies on Tyre, Axle and Vehicle alone.
            await NavigationService.NavigateToAsync<InspectionViewModel>(new InspectionNavigation()
            {
                Axle = Axle,
                Vehicle = Vehicle,
                Type = MountType.Inspecting,
                Tyre = Tyre,
                ChangesSavedCallback = ChangesSavedCallback
            });
        }

        private async Task Mount()
        {
            // A mount sends the current Tyre, which is null when the position was empty at
            // initialization.
            await NavigationService.NavigateToAsync<InspectionViewModel>(new InspectionNavigation()
            {
                Vehicle = Vehicle,
                Axle = Axle,
                Type = MountType.Mounting,
                Tyre = Tyre,
                TyrePositionId = TirePosition.Id,
                ChangesSavedCallback = ChangesSavedCallback
            });
        }

        /// <summary>
        /// This method is handed to the inspection screen, which calls it after saving. Being async
        /// void, its failures do not reach that caller.
        /// </summary>
        private async void ChangesSavedCallback()
        {
            // The vehicle screen is opened first, then RemoveLastFromBackStackAsync runs three
            // times in sequence, so the pages left below the new vehicle page depend on that
            // order.
            await NavigationService.NavigateToAsync<VehicleViewModel>(Vehicle.Id);
            await NavigationService.RemoveLastFromBackStackAsync();
            await NavigationService.RemoveLastFromBackStackAsync();
            await NavigationService.RemoveLastFromBackStackAsync();
        }
    }
}
