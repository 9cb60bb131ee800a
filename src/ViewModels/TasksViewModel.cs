/*
 * Backs a filterable, paged task list: filter properties and commands feed one task query and fill
 * DisplayTasks. InitializeAsync loads the user list once, then loads page 1 while `initialized` is
 * still false, so property changes made during setup trigger no extra loads. After that, each
 * filter setter and the refresh and search commands call Reload, which starts again from page 1.
 * LoadNext appends the following page. Every request goes through GetTasks, which shares `page`,
 * `pageResult`, `cts` and IsBusy with the other methods and lets only the newest request update
 * the list.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Services;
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
    public class TasksViewModel : ViewModelBase
    {
        /// <summary>
        /// Each filter reset replaces this with a new collection rather than clearing it, and
        /// GetTasks appends to whichever instance is current.
        /// </summary>
        ObservableCollection<TaskItem> _displayTasks;
        public ObservableCollection<TaskItem> DisplayTasks
        {
            get { return _displayTasks; }
            set { _displayTasks = value; RaisePropertyChanged(() => DisplayTasks); }
        }

        ObservableCollection<User> _users;
        public ObservableCollection<User> Users
        {
            get { return _users; }
            set { _users = value; RaisePropertyChanged(() => Users); }
        }


        User _requestor;
        public User Requestor
        {
            get { return _requestor; }
            // Filter setters start SetFilter without awaiting it, so the property is set before
            // the reload happens.
            set { _requestor = value; RaisePropertyChanged(() => Requestor); Reload(); }
        }

        User _assignedTo;
        public User AssignedTo
        {
            get { return _assignedTo; }
            set { _assignedTo = value; RaisePropertyChanged(() => AssignedTo); Reload(); }
        }

        string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set { _searchText = value; RaisePropertyChanged(() => SearchText);

                // Only clearing the text reloads here; non-empty text waits for OnSearch.
                if (string.IsNullOrEmpty(SearchText))
                {
                    Reload();
                }
            }
        }



        /// <summary>
        /// The bool? of the chosen option is sent as the search's Active value, and null leaves
        /// that filter unset.
        /// </summary>
        ObservableCollection<KeyValuePair<string, bool?>> _statusOptions;
        public ObservableCollection<KeyValuePair<string, bool?>> StatusOptions
        {
            get { return _statusOptions; }
            set { _statusOptions = value; RaisePropertyChanged(() => StatusOptions); }
        }

        KeyValuePair<string, bool?> _selectedStatusOption;
        public KeyValuePair<string, bool?> SelectedStatusOption
        {
            get { return _selectedStatusOption; }
            set { _selectedStatusOption = value; RaisePropertyChanged(() => SelectedStatusOption); Reload(); }
        }


        /// <summary>
        /// The chosen value is sent as the search's Assigned value, and null leaves that filter
        /// unset.
        /// </summary>
        ObservableCollection<KeyValuePair<string, bool?>> _assignedOptions;
        public ObservableCollection<KeyValuePair<string, bool?>> AssignedOptions
        {
            get { return _assignedOptions; }
            set { _assignedOptions = value; RaisePropertyChanged(() => AssignedOptions); }
        }

        KeyValuePair<string, bool?> _selectedAssignedOption;
        public KeyValuePair<string, bool?> SelectedAssignedOption
        {
            get { return _selectedAssignedOption; }
            set { _selectedAssignedOption = value; RaisePropertyChanged(() => SelectedAssignedOption); Reload(); }
        }


        ObservableCollection<KeyValuePair<string, Priority?>> _priorityOptions;
        public ObservableCollection<KeyValuePair<string, Priority?>> PriorityOptions
        {
            get { return _priorityOptions; }
            set { _priorityOptions = value; RaisePropertyChanged(() => PriorityOptions); }
        }

        KeyValuePair<string, Priority?> _selectedPriority;
        public KeyValuePair<string, Priority?> SelectedPriority
        {
            get { return _selectedPriority; }
            set { _selectedPriority = value; RaisePropertyChanged(() => SelectedPriority); Reload(); }
        }

        /// <summary>
        /// True only while LoadNext waits for a further page, which tells paging apart from a full
        /// reload since GetTasks sets IsBusy in both cases.
        /// </summary>
        bool _isPaging;
        public bool IsPaging
        {
            get { return _isPaging; }
            set { _isPaging = value; RaisePropertyChanged(() => IsPaging); }
        }


        /// <summary>
        /// True while GetData fetches the user list used by the requestor and assignee pickers.
        /// </summary>
        bool _loadingFilters;
        public bool LoadingFilters
        {
            get { return _loadingFilters; }
            set { _loadingFilters = value; RaisePropertyChanged(() => LoadingFilters); }
        }



        /// <summary>
        /// Read from the settings service on every get; nothing here raises a change notification
        /// for it.
        /// </summary>
        public bool CanCreateTasks
        {
            get { return _settingsService.HasPermission("tasks.create"); }
        }

        public bool CanViewAllTasks
        {
            get { return _settingsService.HasPermission("tasks.all"); }
        }

        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand TaskDetailCommand
        {
            get
            {
                return new Command<TaskItem>(async (TaskItem task) =>
                {
                    await TaskDetailAsync(task);
                });
            }
        }

        public ICommand OnRefresh
        {
            get
            {
                return new Command(() =>
                {
                    Reload();
                });
            }
        }

        public ICommand OnAdd
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigationService.NavigateToAsync<AddTaskViewModel>();
                });
            }
        }

        public ICommand OnSearch
        {
            get
            {
                return new Command(() =>
                {
                    Reload();
                });
            }
        }

        /// <summary>
        /// One-based and read by GetTasks from the field. SetFilter resets it to 1 and LoadNext
        /// increments it before each request.
        /// </summary>
        int page = 1;
        readonly int pageSize = 30;
        /// <summary>
        /// Last successful response. LoadNext compares its Total with the rows shown: with Total 75
        /// and 30 per page, page 3 brings the count to 75 and paging stops.
        /// </summary>
        PagedResult<TaskItem> pageResult;

        /// <summary>
        /// Stays false until InitializeAsync has finished. Reload and LoadNext return without doing
        /// anything while it is false.
        /// </summary>
        bool initialized;

        private readonly IAccountService _accountService;
        private readonly ISettingsService _settingsService;
        private readonly IDialogService _dialogService;
        private readonly ITaskService _taskService;

        /// <summary>
        /// Source for the request in flight, or null when none is running.
        /// </summary>
        CancellationTokenSource cts;

        public TasksViewModel(IAccountService accountService, ISettingsService settingsService, IDialogService dialogService,
            ITaskService taskService)
        {
            _accountService = accountService;
            _settingsService = settingsService;
            _dialogService = dialogService;
            _taskService = taskService;          

            // Writing the backing fields skips the setters, so construction raises no
            // notifications and starts no load.
            _statusOptions =
                  new ObservableCollection<KeyValuePair<string, bool?>>()
                   {
                       new KeyValuePair<String, bool?>("Status: All", null),
                       new KeyValuePair<String, bool?>("Status: In Progress", true),
                       new KeyValuePair<string, bool?>("Status: Completed", false)
                   };
            // Defaults to the in-progress option, which sends Active = true.
            _selectedStatusOption = StatusOptions[1];

            _assignedOptions = 
                new ObservableCollection<KeyValuePair<string, bool?>>()
                {
                    new KeyValuePair<String, bool?>("Assigned: All", null),
                    new KeyValuePair<String, bool?>("Assigned: Not Assigned", false),
                    new KeyValuePair<string, bool?>("Assigned: Assigned", true)                    
                };
            // Defaults to the assigned option, which sends Assigned = true.
            _selectedAssignedOption = AssignedOptions[2];

            _priorityOptions =
                new ObservableCollection<KeyValuePair<string, Priority?>>()
                {
                    new KeyValuePair<String, Priority?>("Priority: All", null),
                    new KeyValuePair<String, Priority?>("Priority: High", Priority.High),
                    new KeyValuePair<string, Priority?>("Priority: Normal", Priority.Normal),
                    new KeyValuePair<string, Priority?>("Priority: Low", Priority.Low)
                };
            _selectedPriority = PriorityOptions[0];
        }


        public override async Task InitializeAsync(object navigationData)
        {
            // GetTasks clears this once its request finishes, and LoadNext refuses to page while
            // it is set.
            IsBusy = true;         

            DisplayTasks = new ObservableCollection<TaskItem>();

            // Setting AssignedTo in GetData calls Reload, which returns early because of this
            // flag.
            initialized = false;
            
            await GetData();
            // Passing true lets the first load bypass the `initialized` guard.
            await SetFilter(true);
            
            
            initialized = true;
        }

        /// <summary>
        /// Runs without being awaited, so setters and commands return before the load completes.
        /// </summary>
        private async void Reload() => await SetFilter();

        /// <summary>
        /// Unless `overide` is true, does nothing before initialization. Otherwise it resets to
        /// page 1 with an empty list and fetches again.
        /// </summary>
        public async Task SetFilter(bool overide = false)
        {
            if (!overide)
            {
                if (!initialized) return;
            }

            IsBusy = true;
                
            page = 1;

            DisplayTasks = new ObservableCollection<TaskItem>();      

            await GetTasks();
        }

        public async void LoadNext()
        {
            // A reload or another page still in flight blocks paging, so pages cannot be requested
            // out of order.
            if (!initialized || IsBusy) return;

            // For example, with Total 45 and 30 rows shown, page 2 is requested; once 45 rows are
            // shown the condition fails.
            if (pageResult != null && pageResult.Total > DisplayTasks.Count)
            {
                IsPaging = true;
                // The field is incremented before the request because GetTasks reads `page`
                // directly.
                var next = ++page;
                // A page that failed or was cancelled is asked for again on the next scroll,
                // unless a newer filter has started again from page 1.
                if (!await GetTasks() && page == next) page--;
                IsPaging = false;
            }
        }

        async Task GetData()
        {
            LoadingFilters = true;


            string accessToken = _settingsService.AuthAccessToken;

            // The user list is fetched only once per view model instance; later InitializeAsync
            // calls reuse it.
            if (Users == null) 
            { 
                var res = await _accountService.GetUsers(null, null, accessToken);

                // On failure Users stays null and no alert is shown, so GetTasks skips resolving
                // users.
                if (res.IsSuccess)
                {
                    Users = new ObservableCollection<User>(res.Data.OrderBy(x => x.FullName).ThenBy(x => x.Email));

                    // Defaults the assignee filter to the user whose Id equals the profile Id as
                    // text. It becomes null when there is no profile or no match.
                    AssignedTo = Users.FirstOrDefault(x => x.Id == _settingsService.ProfileSettings?.Id.ToString());
                }
            }



            LoadingFilters = false;
        }


        /// <summary>
        /// Each call cancels the request still running, if any, so that only the latest filter or
        /// page fills DisplayTasks. A cancelled request leaves the list as it stands; a failing one
        /// shows the server's message. Returns whether the page was added.
        /// </summary>
        async Task<bool> GetTasks()
        {
            if (cts != null) cts.Cancel();
            // The local copy lets the checks after the await tell whether this call is still the
            // newest one.
            var tokenSource = cts = new CancellationTokenSource();
            var added = false;

            IsBusy = true;

            try
            {
                // Filter values are read when the request is built, so a change made while
                // awaiting applies only to the next request.
                var res = await _taskService.GetTasks(new TaskSearchBinding()
                {
                    Page = page,
                    PageSize = pageSize,
                    Active = SelectedStatusOption.Value,
                    Assigned = SelectedAssignedOption.Value,
                    AssignedTo = AssignedTo?.Id,
                    Latest = true,
                    Priority = SelectedPriority.Value,
                    ProcessId = null,
                    Search = SearchText,
                    SearchOperator = null,
                    StartedBy = Requestor?.Id,
                    TaskStatus = null,
                    TyreIds = null
                }, _settingsService.AuthAccessToken, tokenSource.Token);

                // A response that arrives after a newer call has cancelled this one is dropped,
                // even if it succeeded.
                if (tokenSource.IsCancellationRequested) return false;

                if (res.IsSuccess)
                {
                    pageResult = res.Data;

                    foreach (var task in res.Data.Data)
                    {
                        // A task whose Id is already shown is skipped, so overlapping pages never
                        // add the same task twice.
                        if (DisplayTasks.FirstOrDefault(x => x.Id == task.Id) == null)
                        {
                            // Looks up the User object for the stored creator Id; the result is
                            // null when no loaded user matches.
                            if (!string.IsNullOrEmpty(task.CreatedBy) && Users != null)
                            {
                                task.CreatedByUser = Users.FirstOrDefault(x => x.Id == task.CreatedBy);
                            }

                            if (!string.IsNullOrEmpty(task.AssignedToId) && Users != null)
                            {
                                task.AssignedToUser = Users.FirstOrDefault(x => x.Id == task.AssignedToId);
                            }

                            DisplayTasks.Add(task);
                        }
                    }
                    // Set even when every row was a duplicate, so LoadNext keeps the page it
                    // advanced to.
                    added = true;
                }
                else
                {
                    // The alert is awaited before IsBusy is cleared, so paging stays blocked while
                    // it is open.
                    await _dialogService.ShowAlertAsync(res.Message, "Could not load tasks", "Close");
                }
            }
            catch
            {
            }

            // A superseded request leaves cts and IsBusy to the newer one still in flight.
            if (cts == tokenSource)
            {
                // Clearing the field stops the next call from cancelling a source whose request
                // has already completed.
                cts = null;

                IsBusy = false;
            }

            return added;
        }

        private async Task TaskDetailAsync(TaskItem task)
        {
            // Passes the task's ProcessId, not the task itself, as navigation data.
            await NavigationService.NavigateToAsync<TaskViewModel>(task.ProcessId);
        }

    }
}
