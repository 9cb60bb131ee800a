/*
 * Shows one tyre with its observations and works out which actions the current user may take on
 * it. InitializeAsync reads a tyre id from the navigation data, then starts two loads without
 * awaiting them. One load fills Tyre, whose setter recomputes the Can flags from the tyre's active
 * state, its current location and the user's permissions. The other load fills TyreObservations.
 * The commands build navigation data from the loaded Tyre to open the edit, scrap, inspection,
 * vehicle and task screens, and selecting an observation offers to resolve it or to create a task
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Tasks;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class TyreViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Null until GetTyre succeeds, and reset to null on every InitializeAsync call.
        /// </summary>
        private Tyre _tyre;
        private bool _canScrap;
        private bool _canMove;
        private bool _canInspect;
        private bool _canEdit;
        /// <summary>
        /// Set only from the navigation data and used as the key for both service calls.
        /// </summary>
        private int _tyreId;
        private bool _loadingObservations;
        private ObservableCollection<TyreObservation> _tyreObservations;
        private readonly ITyreService _tyreService;
        private readonly ISettingsService _settingsService;
        private readonly ITyreObservationService _tyreObservationService;

        #endregion

        #region Properties

        /// <summary>
        /// The setter calls CalcCan after every assignment, so the four Can flags always follow the
        /// current tyre. Assigning null turns them all false.
        /// </summary>
        public Tyre Tyre
        {
            get => _tyre;
            set
            {
                _tyre = value;
                RaisePropertyChanged(() => Tyre);
                CalcCan();
            }
        }

        public bool CanScrap
        {
            get => _canScrap;
            set
            {
                _canScrap = value;
                RaisePropertyChanged(() => CanScrap);
            }
        }

        public bool CanMove
        {
            get => _canMove;
            set
            {
                _canMove = value;
                RaisePropertyChanged(() => CanMove);
            }
        }

        public bool CanInspect
        {
            get => _canInspect;
            set
            {
                _canInspect = value;
                RaisePropertyChanged(() => CanInspect);
            }
        }

        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                _canEdit = value;
                RaisePropertyChanged(() => CanEdit);
            }
        }

        public int TyreId
        {
            get => _tyreId;
            set
            {
                _tyreId = value;
                RaisePropertyChanged(() => TyreId);
            }
        }

        public bool LoadingObservations
        {
            get => _loadingObservations;
            set
            {
                _loadingObservations = value;
                RaisePropertyChanged(() => LoadingObservations);
            }
        }

        public ObservableCollection<TyreObservation> TyreObservations
        {
            get => _tyreObservations;
            set
            {
                _tyreObservations = value;
                RaisePropertyChanged(() => TyreObservations);
            }
        }

        /// <summary>
        /// Re-read from the settings service on each access; no change notification is raised for
        /// it.
        /// </summary>
        public bool CanViewVehicles => _settingsService.HasPermission("vehicles.view");

        /// <summary>
        /// The getter builds a new Command on every read. The parameter is cast directly, so a
        /// non-null argument of another type throws InvalidCastException.
        /// </summary>
        public ICommand OnSelectObservation => new Command(observvationObj =>
        {
            ObservationActionSheet((TyreObservation) observvationObj);
        });

        public ICommand OnVehicleTap => new Command(async () =>
        {
            if (!CanViewVehicles)
            {
                return;
            }

            // A mounted tyre reaches its vehicle through position, axle and vehicle, while a spare
            // stores the vehicle id on the location itself. Any other location type returns before
            // navigating, which leaves the back stack untouched.
            if (Tyre.CurrentLife.CurrentLocation.LocationType == LocationType.TyrePosition)
            {
                await NavigationService.NavigateToAsync<VehicleViewModel>(Tyre.CurrentLife.CurrentLocation
                    .TyrePosition.Axle.Vehicle.Id);
            }
            else if (Tyre.CurrentLife.CurrentLocation.LocationType == LocationType.Spare)
            {
                await NavigationService.NavigateToAsync<VehicleViewModel>(Tyre.CurrentLife.CurrentLocation
                    .VehicleId);
            }
            else
            {
                return;
            }

            // Runs only after one of the two navigations above has completed.
            await NavigationService.RemoveLastFromBackStackAsync();
        });

        /// <summary>
        /// Passes the whole Tyre object as navigation data, and the navigation is not awaited.
        /// </summary>
        public ICommand OnEdit => new Command(() => { NavigationService.NavigateToAsync<EditTyreViewModel>(Tyre); });

        public ICommand OnScrap => new Command(() =>
        {
            NavigationService.NavigateToAsync<ScrapTyreViewModel>(Tyre);
        });

        public ICommand OnMoveToSite => new Command(() =>
        {
            // The casing comes from the first life's pattern make, but the pattern comes from the
            // current life, so a changed tread pattern shows here.
            var tyre = new TyreOverview
            {
                Id = Tyre.Id,
                LifeId = Tyre.CurrentLife.Id,
                Casing = Tyre.FirstLife.Pattern.Make.Name,
                Pattern = Tyre.CurrentLife.Pattern.Name,
                Size = Tyre.Size.Name,
                Serial = Tyre.Serial,
                Life = Tyre.CurrentLifeName
            };

            // Only the site is passed for this move. The spare move below also passes the vehicle
            // id.
            var inspectionNavigation = new InspectionNavigation
            {
                Tyre = tyre,
                SiteId = Tyre.CurrentLife?.CurrentLocation?.SiteId,
                Type = MountType.MovingToSite,
                ChangesSavedCallback = async () =>
                {
                    // The callback reopens this screen for the same tyre id so the data is fresh.
                    // It then removes two back-stack entries, one per call.
                    await NavigationService.NavigateToAsync<TyreViewModel>(Tyre.Id);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
            };
            NavigationService.NavigateToAsync<InspectionViewModel>(inspectionNavigation);
        });

        public ICommand OnMoveToSpare => new Command(() =>
        {
            var tyre = new TyreOverview
            {
                Id = Tyre.Id,
                LifeId = Tyre.CurrentLife.Id,
                Casing = Tyre.FirstLife.Pattern.Make.Name,
                Pattern = Tyre.CurrentLife.Pattern.Name,
                Size = Tyre.Size.Name,
                Serial = Tyre.Serial,
                Life = Tyre.CurrentLifeName
            };

            // Same as the site move, except that VehicleId is also copied from the current
            // location.
            var inspectionNavigation = new InspectionNavigation
            {
                Tyre = tyre,
                SiteId = Tyre.CurrentLife?.CurrentLocation?.SiteId,
                VehicleId = Tyre.CurrentLife?.CurrentLocation?.VehicleId,
                Type = MountType.MovingToSpare,
                ChangesSavedCallback = async () =>
                {
                    await NavigationService.NavigateToAsync<TyreViewModel>(Tyre.Id);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
            };
            NavigationService.NavigateToAsync<InspectionViewModel>(inspectionNavigation);
        });

        public ICommand OnInspect => new Command(() =>
        {
            var tyre = new TyreOverview
            {
                Id = Tyre.Id,
                LifeId = Tyre.CurrentLife.Id,
                Casing = Tyre.FirstLife.Pattern.Make.Name,
                Pattern = Tyre.CurrentLife.Pattern.Name,
                Size = Tyre.Size.Name,
                Serial = Tyre.Serial,
                Life = Tyre.CurrentLifeName
            };

            // Reading CurrentLocation without null checks relies on CanInspect, which is true only
            // when the location exists and is a Site.
            var inspectionNavigation = new InspectionNavigation
            {
                Tyre = tyre,
                SiteId = Tyre.CurrentLife.CurrentLocation.SiteId,
                Type = MountType.Inspecting,
                ChangesSavedCallback = async () =>
                {
                    await NavigationService.NavigateToAsync<TyreViewModel>(Tyre.Id);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
            };
            NavigationService.NavigateToAsync<InspectionViewModel>(inspectionNavigation);
        });

        #endregion

        #region Constructor

        public TyreViewModel(ITyreService tyreService, ISettingsService settingsService,
            ITyreObservationService tyreObservationService)
        {
            _tyreService = tyreService;
            _settingsService = settingsService;
            _tyreObservationService = tyreObservationService;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The cast assumes the navigation data is a boxed int and throws otherwise. IsBusy is
        /// cleared before the loads start, and the two loads are not awaited, so this method
        /// finishes while both are still running.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            // Clears the previous tyre and, through CalcCan, disables every action until the new
            // tyre arrives.
            Tyre = null;
            TyreId = (int)navigationData;
            IsBusy = false;

            GetTyre();
            GetTyreObservations();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// On a failed request Tyre stays null, so all Can flags stay false and no message is
        /// shown.
        /// </summary>
        private async void GetTyre()
        {
            var tyreRequest = await _tyreService.GetTyre(TyreId, _settingsService.AuthAccessToken);
            if (tyreRequest.IsSuccess)
            {
                Tyre = tyreRequest.Data;
            }
        }

        /// <summary>
        /// LoadingObservations brackets the search. An exception is swallowed, but the flag is
        /// still reset afterwards.
        /// </summary>
        private async void GetTyreObservations()
        {
            LoadingObservations = true;

            try
            {
                // Every filter except the one-element list holding TyreId is null or false.
                var tyreObservationRequest = await _tyreObservationService.Search(null, null, null, null, null, false,
                    new List<int> {TyreId}, _settingsService.AuthAccessToken);
                if (tyreObservationRequest.IsSuccess)
                {
                    // Replacing the whole collection raises a single property change instead of
                    // one change per item.
                    TyreObservations = new ObservableCollection<TyreObservation>(tyreObservationRequest.Data.Data);
                }
                else
                {
                    // The previous collection stays (null after Mark as resolved), so the service's
                    // message says why no observations are shown.
                    await DialogService.ShowAlertAsync(tyreObservationRequest.Message, "", "Close");
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Reached after success, after a failure alert, and after a swallowed exception alike.
            LoadingObservations = false;
        }

        /// <summary>
        /// For example, an active tyre held as a Spare, with both move and scrap permissions, gets
        /// CanScrap and CanMove true but CanInspect false. Every rule except CanEdit needs
        /// IsActive, and all of them assume CurrentLife is not null.
        /// </summary>
        private void CalcCan()
        {
            // Scrapping is blocked only while the tyre sits on a vehicle position. Having no
            // location at all is allowed.
            CanScrap = Tyre != null && Tyre.IsActive &&
                       (Tyre.CurrentLife.CurrentLocation == null ||
                        Tyre.CurrentLife.CurrentLocation.LocationType != LocationType.TyrePosition) &&
                       _settingsService.HasPermission("tyres.scrap");

            // Inspection uses the tyres.move permission but is allowed only at a Site.
            CanInspect = Tyre != null && Tyre.IsActive &&
                         Tyre.CurrentLife.CurrentLocation?.LocationType == LocationType.Site &&
                         _settingsService.HasPermission("tyres.move");
            
            // With no location, the null-conditional gives null, which is not TyrePosition, so the tyre
            // can be moved.
            CanMove = Tyre != null && Tyre.IsActive && Tyre.CurrentLife.CurrentLocation?.LocationType !=
                      LocationType.TyrePosition && _settingsService.HasPermission("tyres.move");

            // Editing ignores both IsActive and the location.
            CanEdit = Tyre != null && _settingsService.HasPermission("tyres.manage");
        }

        /// <summary>
        /// Only the actions the user is permitted to take are listed. With none, an alert is shown
        /// instead of an empty sheet.
        /// </summary>
        private async void ObservationActionSheet(TyreObservation tyreObservation)
        {
            var actions = new List<string>();

            if (_settingsService.HasPermission("tyres.manage"))
            {
                actions.Add("Mark as resolved");
            }

            if (_settingsService.HasPermission("tasks.create"))
            {
                actions.Add("Create new task");
            }
            
            if (actions.Count == 0)
            {
                await DialogService.ShowAlertAsync("No actions available", "Limited Permissions", "Ok");
                return;
            }

            // The result is the text of the chosen button. Cancel or dismissal matches neither
            // case below, so nothing happens.
            var result = await UserDialogs.Instance.ActionSheetAsync("Action to take", "Cancel", null, null,
                actions.ToArray());

            switch (result)
            {
                case "Mark as resolved":
                    LoadingObservations = true;
                    // Clears the list before the call, so the stale observation is not shown while
                    // it is being resolved.
                    TyreObservations = null;       
                    // The result of MarkAsResolved is not checked. The reload that follows shows
                    // whatever the server now holds.
                    await _tyreObservationService.MarkAsResolved(tyreObservation.Id, _settingsService.AuthAccessToken);
                                           
                    // Not awaited. GetTyreObservations manages LoadingObservations itself and
                    // resets it to false when it finishes.
                    GetTyreObservations();
                    break;
                case "Create new task":
                    // The task screen receives only the tyre's id and serial, plus the observation
                    // id it is linked to.
                    await NavigationService.NavigateToAsync<AddTaskViewModel>(new AddTaskParameter() 
                    {
                        Tyre = new TyreOverview() {
                            Id = Tyre.Id,
                            Serial = Tyre.Serial
                        },
                        TyreObservationId = tyreObservation.Id
                    });
                    await NavigationService.RemoveLastFromBackStackAsync();
                    break;
            }
        }

        #endregion
    }
}
