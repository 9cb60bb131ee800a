/*
 * Scraps the tyre passed as navigation data. With MaintainHistory on, it sends a scrap record
 * holding the chosen failure, the buffed and rejected flags, comments and an optional photo as
 * base64. With MaintainHistory off, it deletes the tyre instead. Failure types and the full
 * failure list are fetched once per instance and cached. Choosing a type filters the cached
 * failures into Failures and clears the chosen failure. CanScrap is recomputed from the setters of
 * SelectedFailureType, SelectedFailure and MaintainHistory, so the form must be changed through
 * those properties for the scrap button state to follow.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using GarroVia.Core.Helpers;

namespace GarroVia.Core.ViewModels
{
    public class ScrapTyreViewModel : ViewModelBase
    {
        #region Bindings

        /// <summary>
        /// Sorted by name. A null value means not yet loaded, which GetFailureTypes uses as its
        /// cache test.
        /// </summary>
        private ObservableCollection<FailureType> _failureTypes;
        public ObservableCollection<FailureType> FailureTypes
        {
            get => _failureTypes;
            set
            {
                _failureTypes = value;
                RaisePropertyChanged(() => FailureTypes);
            }
        }

        /// <summary>
        /// CanScrapCalc runs before CalcFailures, and CalcFailures then sets SelectedFailure to
        /// null, which runs CanScrapCalc again. Example: with history on, changing the type leaves
        /// CanScrap false until a failure of the new type is picked.
        /// </summary>
        private FailureType _selectedFailureType;
        public FailureType SelectedFailureType
        {
            get => _selectedFailureType;
            set
            {
                _selectedFailureType = value;
                RaisePropertyChanged(() => SelectedFailureType);
                CanScrapCalc();
                CalcFailures();
            }
        }

        /// <summary>
        /// The full sorted failure list, never bound to the view; Failures holds the subset for the
        /// selected type.
        /// </summary>
        private ObservableCollection<Failure> _originalFailures;
        private ObservableCollection<Failure> _failures;
        public ObservableCollection<Failure> Failures
        {
            get => _failures;
            set
            {
                _failures = value;
                RaisePropertyChanged(() => Failures);
            }
        }

        /// <summary>
        /// Its Id becomes FailureId in the scrap record, so Scrap needs it set whenever
        /// MaintainHistory is on, which CanScrap enforces.
        /// </summary>
        private Failure _selectedFailure;
        public Failure SelectedFailure
        {
            get => _selectedFailure;
            set
            {
                _selectedFailure = value;
                RaisePropertyChanged(() => SelectedFailure);
                CanScrapCalc();
            }
        }

        /// <summary>
        /// Buffed, Rejected and Comments are sent only in the scrap record; the delete path ignores
        /// them.
        /// </summary>
        private bool _buffed;
        public bool Buffed
        {
            get => _buffed;
            set
            {
                _buffed = value;
                RaisePropertyChanged(() => Buffed);
            }
        }

        private bool _rejected;
        public bool Rejected
        {
            get => _rejected;
            set
            {
                _rejected = value;
                RaisePropertyChanged(() => Rejected);
            }
        }

        /// <summary>
        /// Turning history off makes CanScrap true regardless of the selections, and Scrap then
        /// deletes the tyre.
        /// </summary>
        private bool _maintainHistory;
        public bool MaintainHistory
        {
            get => _maintainHistory;
            set
            {
                _maintainHistory = value;
                RaisePropertyChanged(() => MaintainHistory);
                CanScrapCalc();
            }
        }

        private string _comments;
        public string Comments
        {
            get => _comments;
            set
            {
                _comments = value;
                RaisePropertyChanged(() => Comments);
            }
        }

        private MediaFile _mediaFile;
        public MediaFile MediaFile
        {
            // Keeps ImagePath in step with the photo: an empty string when there is no file,
            // otherwise the file's path.
            get => _mediaFile;
            set
            {
                _mediaFile = value;

                if (_mediaFile == null)
                {
                    ImagePath = "";
                }
                else
                {
                    ImagePath = _mediaFile.Path;
                }

                RaisePropertyChanged(() => MediaFile);
            }
        }

        private string _imagePath;
        public string ImagePath
        {
            get => _imagePath;
            set
            {
                _imagePath = value;
                RaisePropertyChanged(() => ImagePath);
            }
        }

        private bool _canScrap;
        public bool CanScrap
        {
            get => _canScrap;
            set
            {
                _canScrap = value;
                RaisePropertyChanged(() => CanScrap);
            }
        }
        #endregion

        #region Services

        private readonly IFailureTypeService _failureTypeService;
        private readonly IFailuresService _failuresService;
        private readonly ITyreService _tyreService;
        private readonly ISettingsService _settingsService;

        #endregion

        #region Commands

        public ICommand OnScrap => new Command(() => Scrap());

        public ICommand OnTakePhoto => new Command(() => TakePhoto());

        public ICommand OnSelectPhoto => new Command(() => SelectPhoto());

        /// <summary>
        /// Goes through the MediaFile setter, so ImagePath is cleared as well.
        /// </summary>
        public ICommand OnRemove => new Command(() => { MediaFile = null; });

        #endregion

        #region Parameters

        /// <summary>
        /// Set with "as", so navigation data of any other type leaves it null.
        /// </summary>
        Models.APIModels.Tyre Tyre;

        #endregion

        #region Constructor

        public ScrapTyreViewModel(
            IFailureTypeService failureTypeService,
            IFailuresService failuresService,
            ITyreService tyreService,
            ISettingsService settingsService)
        {
            _failureTypeService = failureTypeService;
            _failuresService = failuresService;
            _tyreService = tyreService;
            _settingsService = settingsService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets the form each time the page is shown. Four fields are written directly to skip
        /// their setters' notifications and recalculations, while MaintainHistory goes through its
        /// setter, which runs CanScrapCalc.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;

            Tyre = navigationData as Models.APIModels.Tyre;

            _selectedFailure = null;
            _selectedFailureType = null;
            _buffed = false;
            _rejected = false;
            _comments = "";
            MaintainHistory = true;
            // The photo goes through its setter too, which also clears ImagePath.
            MediaFile = null;

            // Both loads run concurrently, and each skips its request when its cache is already
            // filled.
            await Task.WhenAll(
                    GetFailureTypes(),
                    GetFailures()
                );

            IsBusy = false;

            CanScrap = false; // So if no failure type is selected it won't be showing
        }

        /// <summary>
        /// If the request fails, FailureTypes stays null and the next InitializeAsync tries again.
        /// </summary>
        private async Task GetFailureTypes()
        {
            if (FailureTypes == null)
            {
                var resp_failure_type = await _failureTypeService.GetFailureTypes(_settingsService.AuthAccessToken);

                if (resp_failure_type.IsSuccess)
                {
                    FailureTypes = new ObservableCollection<FailureType>(resp_failure_type.Data.OrderBy(x => x.Name));
                }
            }
        }

        /// <summary>
        /// The same rule applies to the failure list: a failed request leaves the cache null for a
        /// retry.
        /// </summary>
        private async Task GetFailures()
        {
            if (_originalFailures == null)
            {
                var resp_failures = await _failuresService.GetFailures(_settingsService.AuthAccessToken);

                if (resp_failures.IsSuccess)
                {
                    _originalFailures = new ObservableCollection<Failure>(resp_failures.Data.OrderBy(x => x.Name));
                }
            }
        }

        /// <summary>
        /// Examples: history off gives true; history on with a type but no failure gives false;
        /// history on with both gives true.
        /// </summary>
        private void CanScrapCalc()
        {
            CanScrap = (MaintainHistory == false || (SelectedFailureType != null && SelectedFailure != null));
        }

        private void CalcFailures()
        {
            // Without a type, or before the failures are cached, the list is emptied and the
            // selection cleared.
            if ((SelectedFailureType == null) || (_originalFailures == null))
            {
                Failures = new ObservableCollection<Failure>();

                SelectedFailure = null;

                return;
            }

            // Filtered from the cached full list. The selected failure is cleared, so a failure of
            // the old type cannot remain selected.
            Failures = new ObservableCollection<Failure>(_originalFailures.Where(x => x.FailureTypeId == SelectedFailureType.Id));
            SelectedFailure = null;
        }

        /// <summary>
        /// The media plugin is initialized before its camera capabilities are checked. If the
        /// capture returns no file, the setter clears the photo and its path.
        /// </summary>
        private async void TakePhoto()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DialogService.ShowAlertAsync("No camera available.", "No Camera", "OK");

                return;
            }

            try
            {
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Small
                });

                MediaFile = file;
            }
            catch (Exception)
            {
                // Any exception from the capture is reported to the user as a missing storage
                // permission.
                await DialogService.ShowAlertAsync("This application does not have permission to access your storage. Please enable it from your phone settings.","Permission Required","OK");
            }
        }

        /// <summary>
        /// Works like TakePhoto, but picks from the library and checks only for pick support.
        /// </summary>
        private async void SelectPhoto()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DialogService.ShowAlertAsync("Select photo not supported.", "Not Supported", "OK");
                return;
            }

            try
            {
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Small
                });

                MediaFile = file;
            }
            catch(Exception)
            {
                await DialogService.ShowAlertAsync("This application does not have permission to access your storage. Please enable it from your phone settings.", "Permission Required", "OK");
            }
        }

        /// <summary>
        /// Builds either the scrap record or the delete call, depending on MaintainHistory.
        /// Progress is hidden before the result is shown, so an alert or navigation never appears
        /// under the progress indicator.
        /// </summary>
        private async void Scrap()
        {
            ShowProgress("Scrapping...");

            bool wasSuccessful;
            if (MaintainHistory)
            {
                ScrapDataBindingModel scrapBinding = new ScrapDataBindingModel
                {
                    Buffed = Buffed,
                    Comments = Comments,
                    FailureId = SelectedFailure.Id,
                    Id = Tyre.Id,
                    Rejected = Rejected,
                };

                if (MediaFile != null)
                {
                    // The photo is converted to base64 only when one is attached; otherwise
                    // ImageUpload is left unset.
                    scrapBinding.ImageUpload = await FilesHelper.MediaFileToBase64(MediaFile);
                }

                wasSuccessful = (await _tyreService.ScrapTyre(scrapBinding, _settingsService.AuthAccessToken)).IsSuccess;
            }
            else
            {
                wasSuccessful = (await _tyreService.DeleteTyre(Tyre.Id, _settingsService.AuthAccessToken)).IsSuccess;
            }

            HideProgress();

            if (wasSuccessful)
            {
                if (MaintainHistory)
                {
                    // After a scrap, the tyre's page opens with its id, and two back-stack entries
                    // are then removed.
                    await NavigationService.NavigateToAsync<TyreViewModel>(Tyre.Id);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
                else
                {
                    // After a delete, the app returns to the main page and the whole back stack is
                    // cleared.
                    await NavigationService.NavigateToAsync<MainViewModel>();
                    await NavigationService.RemoveBackStackAsync();
                }
            }
            else
            {
                await DialogService.ShowAlertAsync("Please wait a few minutes and try again.", "Service unavailable", "Close");
            }
        }
        #endregion
    }
}
