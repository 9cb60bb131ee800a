/*
 * Drives a screen that creates a task. InitializeAsync takes an optional tyre and observation id
 * from the navigation parameter, sets default dates and priority, and loads the assignable users.
 * Photos and files are uploaded as soon as they are picked and are listed only when the upload
 * succeeds. Tyre and vehicle are chosen through modal search pages that report back through
 * callbacks. Save checks the required fields, sends the stored file names as JSON with the form
 * values, and opens the new task. One process id, made in InitializeAsync, is shared by every
 * upload, delete, file URL and the saved task, so InitializeAsync has to run before any of them.
 */
using Acr.UserDialogs;
using GarroVia.Core.Common;
using GarroVia.Core.Helpers;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Navigation;
using GarroVia.Core.Models.Tasks;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Downloader;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using Newtonsoft.Json;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;


namespace GarroVia.Core.ViewModels
{
    public class AddTaskViewModel : ViewModelBase
    {
        
        /// <summary>
        /// Made once per InitializeAsync. Uploads, deletes and file URLs all key on it, and Save
        /// sends it as SuggestedProcessId, so the files already uploaded and the new task carry the
        /// same id.
        /// </summary>
        private Guid _processId;
        
        /// <summary>
        /// Copied from the navigation parameter and passed unchanged to Save. It stays null when
        /// the screen opens without a parameter.
        /// </summary>
        private int? _tyreObservationId;
        
        private ObservableCollection<User> _users;
        
        private User _assignedTo;
        
        private TyreOverview _tyre;
        
        private VehicleOverview _vehicle;
        
        private string _title;
        
        /// <summary>
        /// Pairs a display label with its Priority value. InitializeAsync builds it with three
        /// entries: High, Normal, Low.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, Priority>> _priorityOptions;
        
        private KeyValuePair<string, Priority> _selectedPriority;
        
        /// <summary>
        /// Set only in InitializeAsync, to the position of the default priority (1 for Normal).
        /// Save reads SelectedPriority, not this index.
        /// </summary>
        private int _priorityIndex;

        
        private string _note;
        
        /// <summary>
        /// Holds only the calendar day. Save adds StartTime to it, so a midnight StartDate plus a
        /// StartTime of 14:30 gives that day at 14:30.
        /// </summary>
        private DateTime _startDate;
        
        /// <summary>
        /// Time-of-day part of the start, kept apart from StartDate so date and time can be edited
        /// separately.
        /// </summary>
        private TimeSpan _startDateTime;
        
        private DateTime _dueDate;
        
        private TimeSpan _dueDateTime;
        
        /// <summary>
        /// Holds only images whose upload succeeded. FileName is the name the server returned,
        /// which may differ from the local file name.
        /// </summary>
        private ObservableCollection<FileObject> _images = new ObservableCollection<FileObject>();
        
        /// <summary>
        /// Same rule as the images list: only successfully uploaded files, named by the server's
        /// returned name.
        /// </summary>
        private ObservableCollection<FileObject> _attachment = new ObservableCollection<FileObject>();
        
        private readonly ITaskService taskService;
        
        private readonly ISettingsService settingsService;
        
        private readonly IAccountService accountService;
        
        private readonly IAttachmentService attachmentService;
        
        private readonly IDownloaderService downloaderService = DependencyService.Get<IDownloaderService>();
        
        public int? TyreObservationId
        {
            get
            {
                return this._tyreObservationId;
            }
            set
            {
                this._tyreObservationId = value;
                this.RaisePropertyChanged<int?>((() => this.TyreObservationId));
            }
        }
        
        public ObservableCollection<User> Users
        {
            get
            {
                return this._users;
            }
            set
            {
                this._users = value;
                this.RaisePropertyChanged<ObservableCollection<User>>((() => this.Users));
            }
        }
        
        public User AssignedTo
        {
            get
            {
                return this._assignedTo;
            }
            set
            {
                this._assignedTo = value;
                this.RaisePropertyChanged<User>((() => this.AssignedTo));
            }
        }
        
        public TyreOverview Tyre
        {
            get
            {
                return this._tyre;
            }
            set
            {
                this._tyre = value;
                this.RaisePropertyChanged<TyreOverview>((() => this.Tyre));
            }
        }
        
        public VehicleOverview Vehicle
        {
            get
            {
                return this._vehicle;
            }
            set
            {
                this._vehicle = value;
                this.RaisePropertyChanged<VehicleOverview>((() => this.Vehicle));
            }
        }
        
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
                this.RaisePropertyChanged<string>((() => this.Title));
            }
        }
        
        public ObservableCollection<KeyValuePair<string, Priority>> PriorityOptions
        {
            get
            {
                return this._priorityOptions;
            }
            set
            {
                this._priorityOptions = value;
                this.RaisePropertyChanged<ObservableCollection<KeyValuePair<string, Priority>>>((() => this.PriorityOptions));
            }
        }
        
        public KeyValuePair<string, Priority> SelectedPriority
        {
            get
            {
                return this._selectedPriority;
            }
            set
            {
                this._selectedPriority = value;
                this.RaisePropertyChanged<KeyValuePair<string, Priority>>((() => this.SelectedPriority));
            }
        }
        
        public int PriorityIndex
        {
            get
            {
                return this._priorityIndex;
            }
            set
            {
                this._priorityIndex = value;
                this.RaisePropertyChanged<int>((() => this.PriorityIndex));
            }
        }
        
        public string Note
        {
            get
            {
                return this._note;
            }
            set
            {
                this._note = value;
                this.RaisePropertyChanged<string>((() => this.Note));
            }
        }
        
        public DateTime StartDate
        {
            get
            {
                return this._startDate;
            }
            set
            {
                this._startDate = value;
                this.RaisePropertyChanged<DateTime>((() => this.StartDate));
            }
        }
        
        public TimeSpan StartTime
        {
            get
            {
                return this._startDateTime;
            }
            set
            {
                this._startDateTime = value;
                this.RaisePropertyChanged<TimeSpan>((() => this.StartTime));
            }
        }
        
        public DateTime DueDate
        {
            get
            {
                return this._dueDate;
            }
            set
            {
                this._dueDate = value;
                this.RaisePropertyChanged<DateTime>((() => this.DueDate));
            }
        }
        
        public TimeSpan DueTime
        {
            get
            {
                return this._dueDateTime;
            }
            set
            {
                this._dueDateTime = value;
                this.RaisePropertyChanged<TimeSpan>((() => this.DueTime));
            }
        }
        
        public ObservableCollection<FileObject> Images
        {
            get
            {
                return this._images;
            }
            set
            {
                this._images = value;
                this.RaisePropertyChanged<ObservableCollection<FileObject>>((() => this.Images));
            }
        }
        
        public ObservableCollection<FileObject> Attachments
        {
            get
            {
                return this._attachment;
            }
            set
            {
                this._attachment = value;
                this.RaisePropertyChanged<ObservableCollection<FileObject>>((() => this.Attachments));
            }
        }
        
        /// <summary>
        /// Each of these command getters builds a new Command on every read. The view gets its
        /// instance when the binding reads the property.
        /// </summary>
        public ICommand OnDetachTyre
        {
            get
            {
                return new Command((() =>
                            {
                                this.Tyre = null;
                            }));
            }
        }
        
        public ICommand OnDetachVehicle
        {
            get
            {
                return new Command((() =>
                            {
                                this.Vehicle = null;
                            }));
            }
        }
        
        public ICommand OnAttachTyre
        {
            get
            {
                return new Command((() =>
                            {
                                this.AttachTyre();
                            }));
            }
        }
        
        public ICommand OnAttachVehicle
        {
            get
            {
                return new Command((() =>
                            {
                                this.AttachVehicle();
                            }));
            }
        }
        
        public ICommand OnSave
        {
            get
            {
                return new Command((() =>
                            {
                                this.Save();
                            }));
            }
        }
        
        public ICommand OnTakePhoto
        {
            get
            {
                return new Command((() =>
                            {
                                this.TakePhoto();
                            }));
            }
        }
        
        public ICommand OnSelectPhoto
        {
            get
            {
                return new Command((() =>
                            {
                                this.SelectPhoto();
                            }));
            }
        }
        
        public ICommand OnAddAttachment
        {
            get
            {
                return new Command((() =>
                            {
                                this.AddAttachment();
                            }));
            }
        }
        
        public ICommand OnRemoveAttachment
        {
            get
            {
                // The bound CommandParameter must be a FileObject, because the cast throws
                // InvalidCastException for any other type.
                return new Command(((fileObject) => 
                            {
                                this.RemoveAttachment(((FileObject)(fileObject)));
                            }));
            }
        }
        
        public ICommand OnRemoveImage
        {
            get
            {
                // Same cast rule as the attachment command: the parameter has to be a FileObject.
                return new Command(((fileObject) => 
                            {
                                this.RemoveImage(((FileObject)(fileObject)));
                            }));
            }
        }
        
        public AddTaskViewModel(ITaskService taskService, ISettingsService settingsService, IAccountService accountService, IAttachmentService attachmentService)
        {
            // The constructor only stores the services. Nothing is loaded until InitializeAsync
            // runs.
            this.taskService = taskService;
            this.settingsService = settingsService;
            this.accountService = accountService;
            this.attachmentService = attachmentService;
        }
        
        public override async Task InitializeAsync(object navigationData)
        {
            // Navigation data is optional. When it is given it must be an AddTaskParameter, or the
            // cast throws.
            if ((navigationData != null))
            {
                var parameter = ((AddTaskParameter)(navigationData));
                this.Tyre = parameter.Tyre;
                this.TyreObservationId = parameter.TyreObservationId;
            }

            // Resets FFImageLoading's shared configuration to an HttpClient that carries the
            // current bearer token, so images the library fetches over HTTP send it. The
            // library-wide setting is replaced on every initialization.
            FFImageLoading.ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration() { HttpClient = CreateHttpClient(settingsService.AuthAccessToken) });
            // A new id per initialization, so files uploaded during an earlier visit to this
            // screen are not under the id this visit uses.
            this._processId = System.Guid.NewGuid();
            // Defaults: start is now and due is the same time tomorrow. At 09:15 this gives today
            // 09:15 and tomorrow 09:15. DateTime.Now is read separately for each part.
            this.StartDate = DateTime.Now.Date;
            this.StartTime = DateTime.Now.TimeOfDay;
            this.DueDate = DateTime.Now.AddDays(1).Date;
            this.DueTime = DateTime.Now.TimeOfDay;
            this.PriorityOptions = new ObservableCollection<KeyValuePair<string, Priority>> {
                new KeyValuePair<string, Priority>("High", Priority.High),
                new KeyValuePair<string, Priority>("Normal", Priority.Normal),
                new KeyValuePair<string, Priority>("Low", Priority.Low)
            };
            // Defaults to Normal. FirstOrDefault on KeyValuePair would give a default pair if
            // Normal were missing, but the list just built contains it.
            this.SelectedPriority = this._priorityOptions.FirstOrDefault(x => x.Value == Priority.Normal);
            // KeyValuePair compares by value, so IndexOf finds the Normal entry at position 1 in
            // the list above.
            this.PriorityIndex = this._priorityOptions.IndexOf(this.SelectedPriority);
            // Runs last, so the form already holds its defaults while users are loading.
            await this.FetchUsers();
        }
        
        /// <summary>
        /// Replaces Users only on a successful result. On a failed result or an exception it writes
        /// the message to the console and keeps the previous list. IsBusy is cleared on every path,
        /// either before the early return or after the catch.
        /// </summary>
        private async Task FetchUsers()
        {
            IsBusy = true;

            try
            {
                var result = await accountService.GetUsers(null, null, settingsService.AuthAccessToken);
                if (result.IsSuccess)
                {
                    Users = new ObservableCollection<User>(result.Data);
                    IsBusy = false;
                    return;
                }

                Console.WriteLine(result.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            IsBusy = false;
        }
        
        /// <summary>
        /// Runs from the save command as async void, so every failure has to be handled inside.
        /// Title is checked before AssignedTo and only the first missing field is reported. A title
        /// of only spaces passes IsNullOrEmpty.
        /// </summary>
        private async void Save()
        {
            if (string.IsNullOrEmpty(this.Title))
            {
                await DialogService.ShowAlertAsync("Title Required", "Missing Field", "Close");
                return;
            }

            if (this.AssignedTo == null)
            {
                await DialogService.ShowAlertAsync("Assigned To Required", "Missing Field", "Close");
                return;
            }

            try
            {
                // The loading dialog is hidden again right after Add returns, or in the catch if
                // anything throws.
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Adding Task");
                // Stores only the server-side names of the uploaded files. For example, two images
                // and one file serialize to JSON holding two image names and one attachment name.
                var attachments = new TaskAttachments();
                foreach (var image in this.Images)
                {
                    attachments.Images.Add(image.FileName);
                }

                foreach (var attachment in this.Attachments)
                {
                    attachments.Attachments.Add(attachment.FileName);
                }

                // Vehicle and tyre are optional, so a detached one sends a null id. Each stored
                // date is its date part plus its time part. AssignedTo is non-null here because of
                // the check above.
                var result = await taskService.Add(new TaskAddBinding
                {
                    VehicleId = this.Vehicle?.Id,
                    TyreId = this.Tyre?.Id,
                    SuggestedProcessId = this._processId,
                    AssignedToId = this.AssignedTo?.Id,
                    DueDate = this.DueDate + this.DueTime,
                    Notes = this.Note,
                    Priority = this.SelectedPriority.Value,
                    StartDate = this.StartDate + this.StartTime,
                    Title = this.Title,
                    TyreObservationId = this.TyreObservationId,
                    AttachmentsJSON = JsonConvert.SerializeObject(attachments)
                }, settingsService.AuthAccessToken);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                if (result.IsSuccess)
                {
                    // Navigation to the new task runs before the back-stack removal, so the
                    // removal acts on a stack that already holds the task page.
                    await NavigationService.NavigateToAsync<TaskViewModel>(result.Data.ProcessId);
                    await this.NavigationService.RemoveLastFromBackStackAsync();
                    return;
                }

                // On failure the form keeps its values and uploaded files, so a retry saves again
                // under the same process id.
                await DialogService.ShowAlertAsync(result.Message, "Could not add task", "Close");
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                await DialogService.ShowAlertAsync(ex.Message, "Could not add task", "Close");
            }
        }

        /// <summary>
        /// Flow: initialize the media plugin, check the camera, capture a small photo, upload it,
        /// and list it only when the upload succeeds. Plugin.Media returns a null file when the
        /// user cancels, and that ends the method quietly.
        /// </summary>
        private async void TakePhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DialogService.ShowAlertAsync("No camera available.", "No Camera", "OK");
                    return;
                }

                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Small
                });

                if (file == null)
                    return;

                // Only the file name part of the local path is sent as the upload name.
                var fileName = Path.GetFileName(file.Path);

                var bytes = await FilesHelper.MediaFileToBytes(file);

                
                UserDialogs.Instance.ShowLoading("Uploading Image");
                // The upload is stored under this screen's process id. result.Data is the stored
                // name used for the list entry, its URL and any later delete.
                var result = await this.attachmentService.UploadFile(bytes, fileName, this._processId, this.settingsService.AuthAccessToken);
                UserDialogs.Instance.HideLoading();

                if (result.IsSuccess)
                {
                    Images.Add(new FileObject
                    {
                        FileName = result.Data,
                        Url = this.attachmentService.GetFileUrl(this._processId, result.Data)
                    });

                    return;
                }

                // A failed upload leaves Images unchanged and shows the server's message.
                await DialogService.ShowAlertAsync(result.Message, "Could not upload Image", "Close");
            }
            catch (Exception ex)
            {
                // The catch covers plugin setup, capture, byte conversion and upload, and it hides
                // the loading dialog in case the throw came during the upload.
                UserDialogs.Instance.HideLoading();
                await DialogService.ShowAlertAsync(ex.Message, "Could not take photo", "Close");
            }
        }

        
        /// <summary>
        /// Same flow as TakePhoto, but it picks an existing photo. Passing null uses the plugin's
        /// default pick options, with no PhotoSize setting.
        /// </summary>
        private async void SelectPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DialogService.ShowAlertAsync("Select photo not supported.", "Not Supported", "OK");
                    return;
                }

                MediaFile file = await CrossMedia.Current.PickPhotoAsync(null);

                // A null file means the pick was cancelled, so nothing is uploaded.
                if (file == null)
                    return;

                var fileName = Path.GetFileName(file.Path);

                var bytes = await FilesHelper.MediaFileToBytes(file);
               
                UserDialogs.Instance.ShowLoading("Uploading Image");
                var result = await this.attachmentService.UploadFile(bytes, fileName, this._processId, this.settingsService.AuthAccessToken);
                UserDialogs.Instance.HideLoading();

                if (result.IsSuccess)
                {
                    // The URL is built from the process id and the server's stored name, not from
                    // the local path.
                    Images.Add(new FileObject {
                        FileName = result.Data,
                        Url = this.attachmentService.GetFileUrl(this._processId, result.Data)
                    });

                    return;
                }

                await DialogService.ShowAlertAsync(result.Message, "Could not upload Image", "Close");
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                await DialogService.ShowAlertAsync(ex.Message, "Could not select image", "Close");
            }
        }

        /// <summary>
        /// Picks any file with the file picker and uploads its full in-memory DataArray under the
        /// process id. A null result means the pick was cancelled. The file goes into Attachments
        /// only after a successful upload.
        /// </summary>
        private async void AddAttachment()
        {
            try
            {
                var fileData = await CrossFilePicker.Current.PickFile();
                if (fileData == null)
                {
                    return;
                }

                UserDialogs.Instance.ShowLoading("Uploading Attachment");
                // The picker's FileName is sent as the upload name. The name kept afterwards is
                // the one the server returns.
                var result = await this.attachmentService.UploadFile(fileData.DataArray, fileData.FileName, this._processId, this.settingsService.AuthAccessToken);
                UserDialogs.Instance.HideLoading();

                if (result.IsSuccess)
                {
                    Attachments.Add(new FileObject
                    {
                        FileName = result.Data,
                        Url = this.attachmentService.GetFileUrl(this._processId, result.Data)
                    });

                    return;
                }

                // A failed upload leaves Attachments unchanged.
                await DialogService.ShowAlertAsync(result.Message, "Could not upload File", "Close");
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                await DialogService.ShowAlertAsync(ex.Message, "Could not select File", "Close");
            }
        }

        /// <summary>
        /// The image leaves the list only once the server has deleted it. If the delete fails, the
        /// server's message is shown and the list keeps the image, as the server does.
        /// </summary>
        public async void RemoveImage(FileObject fileObject)
        {
            // Choosing Cancel does nothing. The delete uses the same process id and the
            // server-returned FileName the upload stored.
            var result = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to remove this image?", "Remove Image", "Remove", "Cancel");

            if (result)
            {
                var deleted = await this.attachmentService.Delete(this._processId, fileObject.FileName, this.settingsService.AuthAccessToken);
                if (deleted.IsSuccess)
                    Images.Remove(fileObject);
                else
                    await DialogService.ShowAlertAsync(deleted.Message, "Could not remove Image", "Close");
            }
        }

        /// <summary>
        /// Same order as RemoveImage: the list entry goes only once the server delete succeeded.
        /// </summary>
        public async void RemoveAttachment(FileObject fileObject)
        {
            // Choosing Cancel leaves the list and the server untouched. The delete key is the
            // process id plus the stored FileName.
            var result = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to remove this attachment?", "Remove Attachment", "Remove", "Cancel");

            if (result)
            {
                var deleted = await this.attachmentService.Delete(this._processId, fileObject.FileName, this.settingsService.AuthAccessToken);
                if (deleted.IsSuccess)
                    Attachments.Remove(fileObject);
                else
                    await DialogService.ShowAlertAsync(deleted.Message, "Could not remove Attachment", "Close");
            }
        }

        /// <summary>
        /// Opens the tyre search as a modal and returns once it is open. The chosen tyre arrives
        /// later through OnSelect, which closes the modal and replaces any tyre already attached.
        /// OnCancel only closes the modal.
        /// </summary>
        public async void AttachTyre()
        {
            var tyreSearchParam = new TyreSearchParameter() { OnCancel = () => { NavigationService.PopModal(); }, OnSelect = (TyreOverview tyre) => { NavigationService.PopModal(); Tyre = tyre; } };
            await NavigationService.OpenModalAsync<TyreSearchViewModel>(tyreSearchParam);
        }
        
        /// <summary>
        /// Works like AttachTyre: OnSelect closes the vehicle search modal and then replaces
        /// Vehicle. Cancelling leaves the current vehicle in place.
        /// </summary>
        public async void AttachVehicle()
        {
            var vehicleSearchParam = new VehicleSearchParameter() { OnCancel = () => { NavigationService.PopModal(); }, OnSelect = (VehicleOverview vehicle) => { NavigationService.PopModal(); Vehicle = vehicle; } };
            await NavigationService.OpenModalAsync<VehicleSearchViewModel>(vehicleSearchParam);
        }

        /// <summary>
        /// Adds a Bearer Authorization header only when a token is given. An empty or null token
        /// gives a client with no Authorization header.
        /// </summary>
        private HttpClient CreateHttpClient(string token = "")
        {
            var httpClient = new HttpClient();

            if (!string.IsNullOrEmpty(token))
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            return httpClient;
        }
    }
}
