/*
 * Backs a form that applies one outcome (cancel, claim, complete, forward or update) to a task.
 * InitializeAsync unpacks an EditTaskParameter and sets the outcome, which in turn picks the title
 * and whether the forwarding fields show. It then splits the task's dates into date and time
 * fields, selects its priority and starts loading assignable users in the background. The photo
 * and file commands upload each file at once under the task's ProcessId and keep the stored name
 * the server returns, while the remove commands delete it there again. Save joins those names to
 * the task's existing ones, sends a single update and then navigates to the task view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using GarroVia.Core.Common;
using GarroVia.Core.Helpers;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Tasks;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Downloader;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using Newtonsoft.Json;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    /// <summary>
    /// Holds the form state for one task edit. Each setter stores its value and raises change
    /// notification for its own property; only TaskOutcome changes other properties as well.
    /// </summary>
    public class EditTaskViewModel : ViewModelBase
    {
        private TaskBundle _taskBundle;
        private TaskOutcome _taskOutcome;
        private bool _showForwardData;
        private bool _loading;
        private ObservableCollection<User> _users;
        private User _assignedTo;
        private ObservableCollection<KeyValuePair<string,Priority>> _priorityOptions;
        private KeyValuePair<string,Priority> _selectedPriority;
        /// <summary>
        /// Position of SelectedPriority in PriorityOptions: 0 for High, 1 for Normal, 2 for Low, or
        /// -1 when the task's priority is none of these.
        /// </summary>
        private int _priorityIndex;
        private string _note;
        private DateTime _startDate;
        /// <summary>
        /// Holds only a time of day; the matching date lives in _startDate and Save adds the two.
        /// </summary>
        private TimeSpan _startDateTime;
        private DateTime _dueDate;
        private TimeSpan _dueDateTime;
        private string _title;
        private readonly ITaskService taskService;
        private readonly ISettingsService settingsService;
        private readonly IAccountService accountService;
        private readonly IAttachmentService attachmentService;
        /// <summary>
        /// Both lists start empty rather than null, so uploads can add to them and Save can loop
        /// over them even when nothing was attached.
        /// </summary>
        private ObservableCollection<FileObject> _images = new ObservableCollection<FileObject>();
        private ObservableCollection<FileObject> _attachment = new ObservableCollection<FileObject>();
        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService when the view model is created, unlike
        /// the services passed to the constructor.
        /// </summary>
        private readonly IDownloaderService downloaderService = DependencyService.Get<IDownloaderService>();


        public TaskBundle TaskBundle
        {
            get => _taskBundle;
            set
            {
                _taskBundle = value; 
                RaisePropertyChanged(() => TaskBundle);
            }
        }

        /// <summary>
        /// Setting the outcome also sets ShowForwardData, true only for Reassign, and a fixed
        /// Title. For example, Reassign gives "Forward Task", and a value outside the five handled
        /// cases gives "Unknown".
        /// </summary>
        public TaskOutcome TaskOutcome
        {
            get => _taskOutcome;
            set
            {
                _taskOutcome = value; 
                RaisePropertyChanged(() => TaskOutcome);

                if (_taskOutcome == TaskOutcome.Reassign)
                    ShowForwardData = true;
                else
                    ShowForwardData = false;

                    switch (_taskOutcome)
                    {
                        case TaskOutcome.Cancel:
                            Title = "Cancel Task";
                            break;
                        
                        case TaskOutcome.Claim:
                            Title = "Claim Task";
                            break;
                        
                        case TaskOutcome.Complete:
                            Title = "Complete Task";
                            break;
                        
                        case TaskOutcome.Reassign:
                            Title = "Forward Task";
                            break;
                        
                        case TaskOutcome.SaveAndKeep:
                            Title = "Update Task";
                            break;
                        
                        default:
                            Title = "Unknown";
                            break;
                    }
            }
        }

        /// <summary>
        /// FetchUsers reads this to decide whether a failed user load is shown as an alert, so it
        /// has to be set, through TaskOutcome, before FetchUsers starts.
        /// </summary>
        public bool ShowForwardData
        {
            get => _showForwardData;
            set
            {
                _showForwardData = value; 
                RaisePropertyChanged(() => ShowForwardData);
            }
        }

        /// <summary>
        /// True from the start of FetchUsers until it ends, whether the load succeeded, failed or
        /// threw.
        /// </summary>
        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value; 
                RaisePropertyChanged(() => Loading);
            }
        }

        /// <summary>
        /// Null until a user load succeeds; the loaded list leaves out the signed-in user.
        /// </summary>
        public ObservableCollection<User> Users
        {
            get => _users;
            set
            {
                _users = value; 
                RaisePropertyChanged(() => Users);
            }
        }

        /// <summary>
        /// Required only when the outcome is Reassign; Save sends its Id as AssignedToId, or null
        /// when nobody is chosen.
        /// </summary>
        public User AssignedTo
        {
            get => _assignedTo;
            set
            {
                _assignedTo = value; 
                RaisePropertyChanged(() => AssignedTo);
            }
        }

        public ObservableCollection<KeyValuePair<string, Priority>> PriorityOptions
        {
            get => _priorityOptions;
            set
            {
                _priorityOptions = value; 
                RaisePropertyChanged(() => PriorityOptions);
            }
        }

        /// <summary>
        /// KeyValuePair is a struct, so when no option matches, this holds the default pair: a null
        /// label and the Priority enum's zero value. Save then sends that value.
        /// </summary>
        public KeyValuePair<string, Priority> SelectedPriority
        {
            get => _selectedPriority;
            set
            {
                _selectedPriority = value; 
                RaisePropertyChanged(() => SelectedPriority);
            }
        }

        public int PriorityIndex
        {
            get => _priorityIndex;
            set
            {
                _priorityIndex = value; 
                RaisePropertyChanged(() => PriorityIndex);
            }
        }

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
        /// The date properties carry no time and the time properties carry only a time of day. Save
        /// adds them, so a StartDate at midnight plus a StartTime of 09:15 is sent as 09:15 on that
        /// day.
        /// </summary>
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                _startDate = value; 
                RaisePropertyChanged(() => StartDate);
            }
        }

        public TimeSpan StartTime
        {
            get => _startDateTime;
            set
            {
                _startDateTime = value; 
                RaisePropertyChanged(() => StartTime);
            }
        }

        public DateTime DueDate
        {
            get => _dueDate;
            set
            {
                _dueDate = value; 
                RaisePropertyChanged(() => DueDate);
            }
        }

        public TimeSpan DueTime
        {
            get => _dueDateTime;
            set
            {
                _dueDateTime = value; 
                RaisePropertyChanged(() => DueTime);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value; 
                RaisePropertyChanged(() => Title);
            }
        }

        public ObservableCollection<FileObject> Images
        {
            get => _images;
            set
            {
                _images = value; 
                RaisePropertyChanged(() => Images);
            }
        }

        public ObservableCollection<FileObject> Attachments
        {
            get => _attachment;
            set
            {
                _attachment = value; 
                RaisePropertyChanged(() => Attachments);
            }
        }

        /// <summary>
        /// Each read of a command property builds a new Command. The remove commands cast their
        /// parameter to FileObject, so binding anything else throws when the command runs.
        /// </summary>
        public ICommand OnSave => new Command(() => Save());
        
        public ICommand OnTakePhoto => new Command(() => TakePhoto());
        
        public ICommand OnSelectPhoto => new Command(() => SelectPhoto());
        
        public ICommand OnAddAttachment => new Command(() => AddAttachment());
        
        public ICommand OnRemoveAttachment => new Command(fileObject => RemoveAttachment((FileObject)fileObject));
        
        public ICommand OnRemoveImage => new Command(fileObject => RemoveImage((FileObject) fileObject));
        
        /// <summary>
        /// Every service call below passes settingsService.AuthAccessToken as the credential.
        /// </summary>
        public EditTaskViewModel(ITaskService taskService, ISettingsService settingsService, IAccountService accountService, IAttachmentService attachmentService)
        {
            this.taskService = taskService;
            this.settingsService = settingsService;
            this.accountService = accountService;
            this.attachmentService = attachmentService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // navigationData must be an EditTaskParameter whose TaskBundle has a Task. Another
            // type fails the cast, and null fails on the next line.
            var param = (EditTaskParameter) navigationData;
            // TaskOutcome is set first so that Title and ShowForwardData are ready before
            // FetchUsers reads ShowForwardData.
            TaskOutcome = param.TaskOutcome;
            TaskBundle = param.TaskBundle;
            // Stored dates are converted to local time and split into a date and a time of day. A
            // missing start falls back to now, and a missing due date to now plus one hour.
            StartDate = param.TaskBundle.Task.StartDate?.ToLocalTime().Date ?? DateTime.Now.Date;
            StartTime = param.TaskBundle.Task.StartDate?.ToLocalTime().TimeOfDay ?? DateTime.Now.TimeOfDay;
            DueDate = param.TaskBundle.Task.DueDate?.ToLocalTime().Date ?? DateTime.Now.Date;
            // The fallback is not wrapped at midnight. At 23:30 it gives a time of 24:30, and
            // Save's DueDate + DueTime then lands at 00:30 on the following day.
            DueTime = param.TaskBundle.Task.DueDate?.ToLocalTime().TimeOfDay ?? DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(1));
            PriorityOptions = new ObservableCollection<KeyValuePair<string, Priority>>
            {
                new KeyValuePair<string, Priority>("High", Priority.High),
                new KeyValuePair<string, Priority>("Normal", Priority.Normal),
                new KeyValuePair<string, Priority>("Low", Priority.Low)
            };
            // Finds the option whose value matches the task's priority. IndexOf then gives its
            // position, or -1 for the default pair when nothing matched.
            SelectedPriority = _priorityOptions.FirstOrDefault(x => x.Value == param.TaskBundle.Task.Priority);
            PriorityIndex = _priorityOptions.IndexOf(SelectedPriority);

            // FetchUsers is async void and is not awaited, so InitializeAsync returns while users
            // may still be loading; Loading tells when they are in.
            FetchUsers();
            
            return base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// Loads the users a task can be forwarded to, leaving out the signed-in user. A failed
        /// call or an exception is written to the console, a failed call is also shown when
        /// forwarding, and Users is left as it was.
        /// </summary>
        private async void FetchUsers()
        {
            Loading = true;

            try
            {
                var users = await accountService.GetUsers(null, null, settingsService.AuthAccessToken);

                if (users.IsSuccess)
                {
                    // Drops the signed-in user by comparing string Ids. When ProfileSettings is
                    // null the right side is null, so the filter keeps every user whose Id is not
                    // null.
                    users.Data = users.Data.Where(x => x.Id != settingsService.ProfileSettings?.Id.ToString()).ToList();
                    Users = new ObservableCollection<User>(users.Data);
                }
                else
                {
                    Console.WriteLine(users.Message);
                    // The alert appears only while forwarding, the one outcome that shows the user
                    // list; other outcomes only log the message.
                    if (ShowForwardData)
                        await DialogService.ShowAlertAsync(users.Message, "Could not load users", "Close");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Reached on every path, because the catch above does not rethrow.
            Loading = false;
        }

        private async void Save()
        {
            try
            {
                // Checked before the loading indicator is shown, so returning here leaves nothing
                // to hide.
                if (TaskOutcome == TaskOutcome.Reassign && AssignedTo == null)
                {
                    await DialogService.ShowAlertAsync("Assigned To Required", "Missing Field", "Close");
                    return;
                }
                
                // The indicator is hidden after the update call on the normal path, and in the
                // catch if anything throws.
                UserDialogs.Instance.ShowLoading("Updating Task");

                // Names of files uploaded on this screen are appended to copies of the task's
                // existing image and attachment lists, so a Save tried again after a failure does
                // not add them twice. The combined lists are sent as one JSON string.
                var attachments = new TaskAttachments
                {
                    Images = new List<string>(TaskBundle.Task.TaskAttachments.Images),
                    Attachments = new List<string>(TaskBundle.Task.TaskAttachments.Attachments)
                };
                // Only the stored file names go into the JSON; the URLs held in the FileObjects
                // are not sent.
                foreach (var image in Images)
                {
                    attachments.Images.Add(image.FileName);
                }

                foreach (var attachment in Attachments)
                {
                    attachments.Attachments.Add(attachment.FileName);
                }
                
                // Title and SuggestedProcessId are sent as null, and the tyre, observation and
                // vehicle ids are copied unchanged from the task. The date and time parts are
                // joined here, still in local time.
                var response = await taskService.Update(new TaskUpdateBinding
                {
                    Id = TaskBundle.Task.Id,
                    AssignedToId = AssignedTo?.Id,
                    DueDate = DueDate + DueTime,
                    Notes = Note,
                    Priority = SelectedPriority.Value,
                    StartDate = StartDate + StartTime,
                    TaskOutcome = TaskOutcome,
                    Title = null,
                    SuggestedProcessId = null,
                    TyreId = TaskBundle.Task.TyreId,
                    TyreObservationId = TaskBundle.Task.TyreObservationId,
                    VehicleId = TaskBundle.Task.VehicleId,
                    AttachmentsJSON = JsonConvert.SerializeObject(attachments)
                    
                }, settingsService.AuthAccessToken);
                
                UserDialogs.Instance.HideLoading();
                
                if (response.IsSuccess)
                {
                    // On success the task view opens with the task's ProcessId, and then two
                    // entries are removed from the back stack. The removals run after the
                    // navigation, so they act on the stack that already holds the new page.
                    await NavigationService.NavigateToAsync<TaskViewModel>(TaskBundle.Task.ProcessId);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
                else
                {
                    // On failure the form stays open with its uploads and choices intact, so Save
                    // can be pressed again.
                    await DialogService.ShowAlertAsync(response.Message, "Could not update task", "Close");
                }
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                await DialogService.ShowAlertAsync(e.Message, "Could not update task", "Close");
            }
        }

        /// <summary>
        /// Passes the FileObject itself; FullScreenImageViewModel casts its navigation data back to
        /// FileObject to get the URL and name.
        /// </summary>
        private async Task OpenImage(FileObject image)
        {
            await NavigationService.NavigateToAsync<FullScreenImageViewModel>(image);
        }

        /// <summary>
        /// Hands the stored name, its URL and the access token to the platform downloader; an
        /// exception from that call is shown in an alert titled Downloader.
        /// </summary>
        private async Task OpenAttachment(FileObject attachment)
        {
            try
            {
                downloaderService.DownloadFile(attachment.FileName, attachment.Url, settingsService.AuthAccessToken);
            }
            catch (Exception e)
            {
                await DialogService.ShowAlertAsync(e.Message, "Downloader", "Close");
            }
        }

        private async void TakePhoto()
        {
            try
            {
                // Runs before the capability flags are checked, as the media plugin expects.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DialogService.ShowAlertAsync("No camera available.", "No Camera", "OK");
                    return;
                }

                // Small makes the plugin shrink the picture before it is read into memory and
                // uploaded.
                StoreCameraMediaOptions opttions = new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Small
                };

                var file = await CrossMedia.Current.TakePhotoAsync(opttions);

                // TakePhotoAsync gives null when the user cancels the camera, which ends the
                // method without an upload.
                if (file != null)
                {
                    // The local file name is only offered to the server. The name kept afterwards
                    // is the one the upload returns in uploadResult.Data, and that name also
                    // builds the URL under the task's ProcessId.
                    var fileName = Path.GetFileName(file.Path);
                    var fileBinary = await FilesHelper.MediaFileToBytes(file);
                    UserDialogs.Instance.ShowLoading("Uploading Image");
                    var uploadResult = await attachmentService.UploadFile(fileBinary, fileName,
                        TaskBundle.Task.ProcessId, settingsService.AuthAccessToken);
                    UserDialogs.Instance.HideLoading();
                    if (uploadResult.IsSuccess)
                    {
                        Images.Add(new FileObject { FileName = uploadResult.Data, Url = attachmentService.GetFileUrl(TaskBundle.Task.ProcessId, uploadResult.Data) });
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(uploadResult.Message, "Could not upload Image", "Close");
                    }
                }
            }
            catch (Exception e)
            {
                // HideLoading also runs when the failure came before the indicator was shown, such
                // as in Initialize.
                UserDialogs.Instance.HideLoading();
                await DialogService.ShowAlertAsync(e.Message, "Could not take photo", "Close");
            }
        }

        /// <summary>
        /// Follows the same upload path as TakePhoto, but the picture comes from the gallery and
        /// only gallery support is checked.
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

                var file = await CrossMedia.Current.PickPhotoAsync();

                // A null file means the user closed the picker without choosing.
                if (file != null)
                {
                    var fileName = Path.GetFileName(file.Path);
                    var fileBinary = await FilesHelper.MediaFileToBytes(file);
                    UserDialogs.Instance.ShowLoading("Uploading Image");
                    var uploadResult = await attachmentService.UploadFile(fileBinary, fileName,
                        TaskBundle.Task.ProcessId, settingsService.AuthAccessToken);
                    UserDialogs.Instance.HideLoading();
                    if (uploadResult.IsSuccess)
                    {
                        Images.Add(new FileObject { FileName = uploadResult.Data, Url = attachmentService.GetFileUrl(TaskBundle.Task.ProcessId, uploadResult.Data) });
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(uploadResult.Message, "Could not upload Image", "Close");
                    }
                }
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                await DialogService.ShowAlertAsync(e.Message, "Could not select image", "Close");
            }
        }

        private async void AddAttachment()
        {
            try
            {
                // PickFile gives null when the user cancels; otherwise the whole file is already
                // in DataArray.
                var fileData = await CrossFilePicker.Current.PickFile();

                if (fileData is null)
                    return;

                // Unlike photos, the file is uploaded at its original size under the name the
                // picker reports, and the stored name returned is what goes into Attachments.
                UserDialogs.Instance.ShowLoading("Uploading Attachment");
                var uploadResult = await attachmentService.UploadFile(fileData.DataArray, fileData.FileName,
                    TaskBundle.Task.ProcessId, settingsService.AuthAccessToken);
                UserDialogs.Instance.HideLoading();
                if (uploadResult.IsSuccess)
                {
                    Attachments.Add(new FileObject { FileName = uploadResult.Data, Url = attachmentService.GetFileUrl(TaskBundle.Task.ProcessId, uploadResult.Data) });
                }
                else
                {
                    await DialogService.ShowAlertAsync(uploadResult.Message, "Could not upload File", "Close");
                }
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                await DialogService.ShowAlertAsync(e.Message, "Could not select File", "Close");
            }
        }

        /// <summary>
        /// Runs only after the user confirms. The file is deleted on the server under the same
        /// ProcessId and stored name, and the entry leaves the list only when that succeeded;
        /// otherwise the server's message is shown.
        /// </summary>
        public async void RemoveImage(FileObject fileObject)
        {
            var confirmation = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to remove this image?", "Remove Image", "Remove", "Cancel");
            // ConfirmAsync is true only when Remove is pressed; Cancel leaves both the server and
            // the list unchanged.
            if (confirmation == true)
            {
                var deleted = await attachmentService.Delete(TaskBundle.Task.ProcessId, fileObject.FileName, settingsService.AuthAccessToken);
                if (deleted.IsSuccess)
                    Images.Remove(fileObject);
                else
                    await DialogService.ShowAlertAsync(deleted.Message, "Could not remove Image", "Close");
            }
        }
        
        /// <summary>
        /// Uses the same confirm, delete and remove steps as RemoveImage, applied to Attachments.
        /// </summary>
        public async void RemoveAttachment(FileObject fileObject)
        {
            var confirmation = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to remove this attachment?", "Remove Attachment", "Remove", "Cancel");
            if (confirmation == true)
            {
                var deleted = await attachmentService.Delete(TaskBundle.Task.ProcessId, fileObject.FileName, settingsService.AuthAccessToken);
                if (deleted.IsSuccess)
                    Attachments.Remove(fileObject);
                else
                    await DialogService.ShowAlertAsync(deleted.Message, "Could not remove Attachment", "Close");
            }
        }
    }
}
