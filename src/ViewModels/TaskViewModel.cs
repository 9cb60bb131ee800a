/*
 * Shows one task of a process. On initialization it takes the process id, points the shared image
 * loader at an HttpClient carrying the saved bearer token, and loads users, the latest task and
 * its process logs in that order. Users come first because the task and each log look up their
 * creator and assignee in that list, and the logs need the process id from the loaded task.
 * Setting TaskBundle recomputes the remove, claim and edit flags. Commands open images, download
 * attachments, go to the edit screen with a chosen outcome, claim the task with a note, or delete
 * it and return to the main screen.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FFImageLoading;
using FFImageLoading.Config;
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Tasks;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Downloader;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Services;
using Newtonsoft.Json;
using Plugin.DeviceInfo.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class TaskViewModel : ViewModelBase
    {
        private bool _loadingTask;
        public bool LoadingTask
        {
            get { return _loadingTask; }
            set { _loadingTask = value; RaisePropertyChanged(() => LoadingTask); }
        }
 
        private bool _loadingUsers;
        public bool LoadingsUsers
        {
            get { return _loadingUsers; }
            set { _loadingUsers = value; RaisePropertyChanged(() => LoadingsUsers); }
        }

        private ObservableCollection<User> _users;
        public ObservableCollection<User> Users
        {
            get { return _users; }
            set { _users = value; RaisePropertyChanged(() => Users); }
        }

        /// <summary>
        /// Starts as an empty collection, but Refresh sets it to null until FetchTask replaces it,
        /// so bindings must cope with null.
        /// </summary>
        private ObservableCollection<FileObject> _images = new ObservableCollection<FileObject>();
        public ObservableCollection<FileObject> Images
        {
            get { return _images; }
            set { _images = value; RaisePropertyChanged(() => Images); }
        }
        private ObservableCollection<FileObject> _attachment = new ObservableCollection<FileObject>();
        public ObservableCollection<FileObject> Attachments
        {
            get { return _attachment; }
            set { _attachment = value; RaisePropertyChanged(() => Attachments); }
        }
        private TaskBundle _taskBundle;
        public TaskBundle TaskBundle
        {
            get { return _taskBundle; }
            // Every assignment, including the null set by Refresh, recalculates the three Can
            // flags through CalcCan.
            set { _taskBundle = value; RaisePropertyChanged(() => TaskBundle); CalcCan(); }
        }

        private bool _loadingLogs;
        public bool LoadingLogs
        {
            get { return _loadingLogs; }
            set { _loadingLogs = value; RaisePropertyChanged(() => LoadingLogs); }
        }

        private ObservableCollection<ProcessLog> _processLogs;
        public ObservableCollection<ProcessLog> ProcessLogs
        {
            get { return _processLogs; }
            set { _processLogs = value; RaisePropertyChanged(() => ProcessLogs); }
        }

        private bool _canRemoveTask;
        public bool CanRemoveTask
        {
            get { return _canRemoveTask; }
            set { _canRemoveTask = value; RaisePropertyChanged(() => CanRemoveTask); }
        }

        private bool _canClaimTask;
        public bool CanClaimTask
        {
            get { return _canClaimTask; }
            set { _canClaimTask = value; RaisePropertyChanged(() => CanClaimTask); }
        }

        private bool _canEditTask;
        public bool CanEditTask
        {
            get { return _canEditTask; }
            set { _canEditTask = value; RaisePropertyChanged(() => CanEditTask); }
        }

        /// <summary>
        /// Each read of a command property builds a new Command; the parameter is cast to
        /// FileObject, so binding any other type throws when the command runs.
        /// </summary>
        public ICommand OnOpenImage => new Command<object>(async (imageObject) => await OpenImage((FileObject)imageObject));

        public ICommand OnOpenAttachment => new Command<object>(async (attachmentObject) => await OpenAttachment((FileObject)attachmentObject));

        public ICommand OnEdit => new Command(() => Edit());

        public ICommand OnClaim => new Command(() => Claim());

        public ICommand OnDelete => new Command(() => Delete());

        public ICommand OnRefresh => new Command(async () => await Refresh());

        /// <summary>
        /// Set once by InitializeAsync; Refresh loads nothing while it is null.
        /// </summary>
        private Guid? _processId;
        private readonly IAttachmentService attachmentService;
        private readonly IAccountService accountService;
        private readonly ITaskService taskService;
        private readonly ISettingsService settingsService;
        private readonly IDialogService dialogService;
        private readonly IProcessLogService processLogService;
        private readonly IDownloaderService downloaderService;
        public TaskViewModel(IAccountService accountService, IProcessLogService processLogService, ITaskService taskService, ISettingsService settingsService, IDialogService dialogService, IAttachmentService attachmentService)
        {
            this.taskService = taskService;
            this.settingsService = settingsService;
            this.dialogService = dialogService;
            this.processLogService = processLogService;
            this.accountService = accountService;
            this.attachmentService = attachmentService;
            // Resolved from the Xamarin.Forms DependencyService rather than passed to the
            // constructor like the other services.
            this.downloaderService = DependencyService.Get<IDownloaderService>();
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Unboxes the navigation argument, so anything other than a boxed Guid throws here.
            _processId = (Guid)navigationData;
            // Replaces the global FFImageLoading configuration so that image requests, such as the
            // attachment image URLs, send the bearer token; the token is read only once, at this
            // point.
            ImageService.Instance.Initialize(new Configuration()
            {

                HttpClient = CreateHttpClient(settingsService.AuthAccessToken)
            });
            await Refresh();
        }

        private async Task OpenImage(FileObject image)
        {
            if (image != null)
                await NavigationService.NavigateToAsync<FullScreenImageViewModel>(image);
        }

        private async Task OpenAttachment(FileObject attachment)
        {
            try{
                // Hands the file name, URL and token to the platform downloader; only an exception
                // thrown by this call itself is caught and shown.
                downloaderService.DownloadFile(attachment.FileName, attachment.Url, settingsService.AuthAccessToken);
            }catch(Exception ex){
                await DialogService.ShowAlertAsync(ex.Message, "Downloader", "Close");
            }
        }

        private async Task Refresh()
        {
            // Clears every displayed value first so nothing stale shows while reloading; clearing
            // TaskBundle also turns all Can flags off.
            TaskBundle = null;
            Users = null;
            ProcessLogs = null;
            Images = null;
            Attachments = null;
            if (_processId != null)
            {
                // Order matters: users are needed to resolve names in the task and logs, and the
                // logs need the process id from the task.
                await FetchUsers();
                await FetchTask();
                await FetchProcessLogs();
            }
        }

        private async Task FetchUsers()
        {
            LoadingsUsers = true;
            try
            {
                // Both filters are passed as null; on failure or an exception Users stays null,
                // and the later lookups skip user linking.
                var usersResponse = await accountService.GetUsers(null, null, settingsService.AuthAccessToken);
                if (usersResponse.IsSuccess)
                {
                    Users = new ObservableCollection<User>(usersResponse.Data);
                }
                else
                {
                    System.Console.WriteLine(usersResponse.Message);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            // Reached on every path because the catch takes all exceptions, so the flag is always
            // cleared.
            LoadingsUsers = false;
        }

        private async Task FetchTask()
        {
            LoadingTask = true;
            try
            {
                // The cast holds because Refresh checks _processId for null before calling.
                var taskResponse = await taskService.GetLatestByProcessId((Guid)_processId, settingsService.AuthAccessToken);
                if (taskResponse.IsSuccess)
                {
                    // Links the creator by matching a user Id to the id string; no match leaves
                    // the link null.
                    if (!string.IsNullOrEmpty(taskResponse.Data.Task.CreatedBy) && Users != null)
                        taskResponse.Data.Task.CreatedByUser = Users.FirstOrDefault(x => x.Id == taskResponse.Data.Task.CreatedBy);
                    if (!string.IsNullOrEmpty(taskResponse.Data.Task.AssignedToId) && Users != null)
                        taskResponse.Data.Task.AssignedToUser = Users.FirstOrDefault(x => x.Id == taskResponse.Data.Task.AssignedToId);
                    // Assigned before building Images and Attachments, which read TaskBundle.Task;
                    // the assignment also runs CalcCan.
                    TaskBundle = taskResponse.Data;

                    // Each stored image name becomes a FileObject whose Url comes from the
                    // attachment service, keyed by the task's process id and the name.
                    Images = new ObservableCollection<FileObject>(TaskBundle.Task.TaskAttachments.Images.Select(x => new FileObject {
                        FileName = x,
                        Url = attachmentService.GetFileUrl(TaskBundle.Task.ProcessId, x)
                    }));

                    Attachments = new ObservableCollection<FileObject>(TaskBundle.Task.TaskAttachments.Attachments.Select(x => new FileObject
                    {
                        FileName = x,
                        Url = attachmentService.GetFileUrl(TaskBundle.Task.ProcessId, x)
                    }));
                }
                else
                {
                    // On failure TaskBundle stays null, so FetchProcessLogs returns without
                    // loading and all Can flags stay false.
                    System.Console.WriteLine(taskResponse.Message);
                    await dialogService.ShowAlertAsync("Please try again later", "Could not load task", "Close");
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                await dialogService.ShowAlertAsync("Please try again later", "Could not load task", "Close");
            }
            LoadingTask = false;
        }

        private async Task FetchProcessLogs()
        {
            // Without a loaded process there is no id to query, so the logs stay null and
            // LoadingLogs is never set.
            if (TaskBundle?.Process?.Id == null)
                return;
            LoadingLogs = true;
            try
            {
                var response = await processLogService.Get(TaskBundle.Process.Id, settingsService.AuthAccessToken);
                if(response.IsSuccess)
                {
                    // Each log gets the user who made it and its assignee linked from Users, the
                    // same way FetchTask links the task.
                    foreach (var log in response.Data)
                    {
                        if(!string.IsNullOrEmpty(log.CreatedBy) && Users != null)
                            log.ActionedBy = Users.FirstOrDefault(x => x.Id == log.CreatedBy);
                        if (!string.IsNullOrEmpty(log.AssignedToId) && Users != null)
                            log.AssignedToUser = Users.FirstOrDefault(x => x.Id == log.AssignedToId);
                    }
                    ProcessLogs = new ObservableCollection<ProcessLog>(response.Data);
                }
                else
                {
                    System.Console.WriteLine(response.Message);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            LoadingLogs = false;
        }

        /// <summary>
        /// A null or empty token gives a client without an Authorization header; otherwise every
        /// request carries a Bearer header with the token.
        /// </summary>
        private HttpClient CreateHttpClient(string token = "")
        {
            var httpClient = new HttpClient();

            if (!string.IsNullOrEmpty(token))
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }

            return httpClient;
        }

        /// <summary>
        /// The current profile Id is compared as a string with the task's AssignedToId. Example: an
        /// active task assigned to someone else, viewed by a user holding tasks.claim, gives
        /// CanClaimTask true and CanEditTask false; after that user claims it and the view
        /// refreshes, CanClaimTask becomes false and CanEditTask true. Removing needs tasks.delete
        /// and being the assignee, and does not depend on IsActive.
        /// </summary>
        private void CalcCan()
        {
            if(TaskBundle == null)
            {
                CanRemoveTask = false;
                CanClaimTask = false;
                CanEditTask = false;
                return;
            }
            CanRemoveTask = settingsService.HasPermission("tasks.delete") && (TaskBundle?.Task?.AssignedToId == (settingsService.ProfileSettings?.Id.ToString()));
            CanClaimTask = TaskBundle?.Task?.IsActive == true && settingsService.HasPermission("tasks.claim") && TaskBundle?.Task?.AssignedToId != settingsService.ProfileSettings?.Id.ToString();
            CanEditTask = TaskBundle?.Task?.IsActive == true && TaskBundle?.Task?.AssignedToId == settingsService.ProfileSettings?.Id.ToString();
        }

        /// <summary>
        /// These are also the exact strings the action sheet returns, which Edit switches on.
        /// </summary>
        const string ACTION_CLOSE = "Close";
        const string ACTION_FORWARD = "Forward to another person";
        const string ACTION_SAFE = "Save and Keep";
        const string ACTION_CANCEL = "Cancel";
        const string ACTION_COMPLETE = "Complete";

        private async void Edit()
        {
            // Close is the sheet's cancel button; the other four are the selectable options.
            var action = await UserDialogs.Instance.ActionSheetAsync("Action to take", ACTION_CLOSE, null, default, new String[] { ACTION_FORWARD, ACTION_SAFE, ACTION_COMPLETE, ACTION_CANCEL});
            var param = new EditTaskParameter
            {
                TaskBundle = TaskBundle
            };
            switch (action)
            {
                // Choosing Close leaves without navigating.
                case ACTION_CLOSE:
                    return;
                case ACTION_FORWARD:
                    param.TaskOutcome = TaskOutcome.Reassign;
                    break;
                case ACTION_SAFE:
                    param.TaskOutcome = TaskOutcome.SaveAndKeep;
                    break;
                case ACTION_CANCEL:
                    param.TaskOutcome = TaskOutcome.Cancel;
                    break;
                case ACTION_COMPLETE:
                    param.TaskOutcome = TaskOutcome.Complete;
                    break;
            }
            // EditTaskViewModel receives the current bundle together with the chosen outcome.
            await NavigationService.NavigateToAsync<EditTaskViewModel>(param);
        }

        private async void Claim()
        {
            // The prompt returns at once; the entered note is handled later in ClaimTaskAction
            // through OnAction.
            UserDialogs.Instance.Prompt(new PromptConfig
            {
                InputType = Acr.UserDialogs.InputType.Name,
                Placeholder = "Note",
                Title = "Claim Task",
                CancelText = ACTION_CANCEL,
                OkText = "Claim",
                IsCancellable = true,
                OnAction = ClaimTaskAction,
            });
        }

        private async void ClaimTaskAction(PromptResult result)
        {
            // A cancelled prompt does nothing.
            if (result.Ok)
            {
                UserDialogs.Instance.ShowLoading("Claiming Task");
                var response = await taskService.Claim(TaskBundle.Task.Id, new TaskClaimBinding
                {
                    Note = result.Value
                }, settingsService.AuthAccessToken);
                UserDialogs.Instance.HideLoading();
                if(response.IsSuccess)
                {
                    // Reloading fetches the new assignee and recomputes the flags, so claiming is
                    // no longer offered to the user who just claimed.
                    await Refresh();
                }
                else
                {
                    await dialogService.ShowAlertAsync(response.Message, "Could not claim task", "Close");
                }
            }
        }

        private async void Delete()
        {
            var result = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to remove this task?", "Remove task", "Remove", "Cancel");
            if(result)
            {
                UserDialogs.Instance.ShowLoading("Removing Task");
                var response = await taskService.Delete(TaskBundle.Task.Id, settingsService.AuthAccessToken);
                UserDialogs.Instance.HideLoading();
                if(response.IsSuccess)
                {
                    // After deletion the main screen is pushed and the two most recent back-stack
                    // entries are removed, taking the pages behind it out of the history.
                    await NavigationService.NavigateToAsync<MainViewModel>();
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
                else
                {
                    await dialogService.ShowAlertAsync(response.Message, "Could not remove task", "Close");
                }
            }
        }
    }
}
