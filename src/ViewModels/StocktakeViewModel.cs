/*
 * Drives a stocktake screen for one site. InitializeAsync takes the site and stocktake from
 * navigation data, and GetStocktake reloads the stocktake and rebuilds four tyre lists. Three of
 * the lists (unchecked, checked, invalid) are paged queries to the tyre service, and each has its
 * own page counter, loading flag, search text, last paged result and cancellation source. The
 * not-found list is filtered in memory from the stocktake's AdditionalData. Actions that change
 * the stocktake sit behind confirmation dialogs and call the stocktake service. On success they
 * assign the returned stocktake, which recomputes the permission flags, and then reload the lists
 * that changed; on failure they go through HandleResyncStockTake.
 */
using Acr.UserDialogs;
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Navigation;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    /// <summary>
    /// IsBusy, NavigationService, ShowProgress and HideProgress are used here but not declared in
    /// this class; they come from ViewModelBase.
    /// </summary>
    public class StocktakeViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in InitializeAsync and passed to every service call in this class. Reloads
        /// therefore target this id, not whatever Stocktake currently holds.
        /// </summary>
        private Guid stockTakeId;

        private Stocktake _stocktake;
        /// <summary>
        /// Each assignment, including null, recomputes CanDelete and CanModifyStocktake, so every
        /// response assigned here updates the button state. A null value makes both flags false.
        /// </summary>
        public Stocktake Stocktake
        {
            get { return _stocktake; }
            set
            {
                _stocktake = value;
                RaisePropertyChanged(() => Stocktake);
                CalculateCanDelete();
                CalculateCanModifyStocktake();
            }
        }

        private Site _site;
        public Site Site
        {
            get { return _site; }
            set
            {
                _site = value;
                RaisePropertyChanged(() => Site);
            }
        }

        /// <summary>
        /// Written by CalculateCanDelete whenever Stocktake changes, and forced to false at the
        /// start of InitializeAsync.
        /// </summary>
        private bool _canDelete;
        public bool CanDelete
        {
            get { return _canDelete; }
            set
            {
                _canDelete = value;
                RaisePropertyChanged(() => CanDelete);
            }
        }

        /// <summary>
        /// True only for a non-null stocktake that is not Completed and a user with one of the two
        /// site permissions. It also decides whether SelectNotFoundTyre offers "Remove Tyre".
        /// </summary>
        private bool _canModifyStocktake;
        public bool CanModifyStocktake
        {
            get { return _canModifyStocktake; }
            set
            {
                _canModifyStocktake = value;
                RaisePropertyChanged(() => CanModifyStocktake);
            }
        }

        /// <summary>
        /// A Set*Filter call replaces this collection with a new instance, and GetUncheckedTyres
        /// appends later pages to it.
        /// </summary>
        private ObservableCollection<TyreOverview> _uncheckedTyres;
        public ObservableCollection<TyreOverview> UncheckedTyres
        {
            get { return _uncheckedTyres; }
            set
            {
                _uncheckedTyres = value;
                RaisePropertyChanged(() => UncheckedTyres);
            }
        }

        /// <summary>
        /// True while an unchecked-tyres request is in flight. LoadMoreUncheckedTyres reads it so a
        /// scroll during a load does not request another page.
        /// </summary>
        private bool _uncheckedTyresLoading;
        public bool UncheckedTyresLoading
        {
            get { return _uncheckedTyresLoading; }
            set
            {
                _uncheckedTyresLoading = value;
                RaisePropertyChanged(() => UncheckedTyresLoading);
            }
        }

        /// <summary>
        /// Setting this only raises a change notification. The list is queried again only when
        /// OnSearchUncheckedTyres or OnRefreshUncheckedTyres runs.
        /// </summary>
        public string _uncheckedTyresSearch;
        public string UncheckedTyresSearch
        {
            get { return _uncheckedTyresSearch; }
            set
            {
                _uncheckedTyresSearch = value;
                RaisePropertyChanged(() => UncheckedTyresSearch);
            }
        }

        /// <summary>
        /// Holds the last successful page response. Its PageCount is the upper bound
        /// LoadMoreUncheckedTyres checks before asking for the next page.
        /// </summary>
        private PagedResult<TyreOverview> _uncheckedTyresPagedResult;
        public PagedResult<TyreOverview> UncheckedTyresPagedResult
        {
            get { return _uncheckedTyresPagedResult; }
            set
            {
                _uncheckedTyresPagedResult = value;
                RaisePropertyChanged(() => UncheckedTyresPagedResult);
            }
        }

        private ObservableCollection<TyreOverview> _checkedTyres;
        public ObservableCollection<TyreOverview> CheckedTyres
        {
            get { return _checkedTyres; }
            set
            {
                _checkedTyres = value;
                RaisePropertyChanged(() => CheckedTyres);
            }
        }

        private bool _checkedTyresLoading;
        public bool CheckedTyresLoading
        {
            get { return _checkedTyresLoading; }
            set
            {
                _checkedTyresLoading = value;
                RaisePropertyChanged(() => CheckedTyresLoading);
            }
        }

        public string _checkedTyresSearch;
        public string CheckedTyresSearch
        {
            get { return _checkedTyresSearch; }
            set
            {
                _checkedTyresSearch = value;
                RaisePropertyChanged(() => CheckedTyresSearch);
            }
        }

        private PagedResult<TyreOverview> _checkedTyresPagedResult;
        public PagedResult<TyreOverview> CheckedTyresPagedResult
        {
            get { return _checkedTyresPagedResult; }
            set
            {
                _checkedTyresPagedResult = value;
                RaisePropertyChanged(() => CheckedTyresPagedResult);
            }
        }

        private ObservableCollection<TyreOverview> _invalidTyres;
        public ObservableCollection<TyreOverview> InvalidTyres
        {
            get { return _invalidTyres; }
            set
            {
                _invalidTyres = value;
                RaisePropertyChanged(() => InvalidTyres);
            }
        }

        private bool _invalidTyresLoading;
        public bool InvalidTyresLoading
        {
            get { return _invalidTyresLoading; }
            set
            {
                _invalidTyresLoading = value;
                RaisePropertyChanged(() => InvalidTyresLoading);
            }
        }

        public string _invalidTyresSearch;
        public string InvalidTyresSearch
        {
            get { return _invalidTyresSearch; }
            set
            {
                _invalidTyresSearch = value;
                RaisePropertyChanged(() => InvalidTyresSearch);
            }
        }

        /// <summary>
        /// Used by SetNotFoundTyresFilter as a case-insensitive substring filter on Serial, applied
        /// in memory rather than sent to a service.
        /// </summary>
        public string _notfoundTyresSearch;
        public string NotFoundTyresSearch
        {
            get { return _notfoundTyresSearch; }
            set
            {
                _notfoundTyresSearch = value;
                RaisePropertyChanged(() => NotFoundTyresSearch);
            }
        }

        /// <summary>
        /// Built from Stocktake.AdditionalData.TyresToAdd and not paged. RemoveTyre also removes
        /// entries from it directly.
        /// </summary>
        private ObservableCollection<TyreAddBindingStockTake> _tyresNotFound;
        public ObservableCollection<TyreAddBindingStockTake> TyresNotFound
        {
            get { return _tyresNotFound; }
            set
            {
                _tyresNotFound = value;
                RaisePropertyChanged(() => TyresNotFound);
            }
        }

        private PagedResult<TyreOverview> _invalidTyresPagedResult;
        public PagedResult<TyreOverview> InvalidTyresPagedResult
        {
            get { return _invalidTyresPagedResult; }
            set
            {
                _invalidTyresPagedResult = value;
                RaisePropertyChanged(() => InvalidTyresPagedResult);
            }
        }

        /// <summary>
        /// Set in InitializeAsync as the inverse of the navigation data's RefreshSite flag.
        /// </summary>
        public bool NavigatingFromTyreAdd { get; private set; }
        private readonly ITyreService _tyreService;
        private readonly IStocktakeService _stocktakeService;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// The page counters are 1-based. Set*Filter resets them to 1, LoadMore* increments them,
        /// and a failed next-page request steps them back.
        /// </summary>
        private int _uncheckedTyresPage = 1;
        private int _checkedTyresPage = 1;
        private int _invalidTyresPage = 1;
        /// <summary>
        /// Every paged query asks for 30 tyres per page.
        /// </summary>
        private readonly int pageSize = 30;

        /// <summary>
        /// One source per list. A new request cancels the previous one and stores its own source
        /// here, and the loaders compare against this reference to tell whether they are still the
        /// latest request.
        /// </summary>
        CancellationTokenSource uncheckedCts;
        CancellationTokenSource checkedCts;
        CancellationTokenSource invalidCts;

        /// <summary>
        /// Each read of a command property builds a new Command. The actions start their work and
        /// return without waiting for it.
        /// </summary>
        public ICommand OnDelete => new Command(() =>
        {
            OnDeleteAsync();
        });

        public ICommand OnSubmit => new Command(() =>
        {
            OnSubmitAsync();
        });

        public ICommand OnRefresh => new Command(() =>
        {
            GetStocktake();
        });

        public ICommand OnAddInvalidStock => new Command(() =>
        {
            AddInvalidStock();
        });

        public ICommand OnAddNewStock => new Command(() =>
        {
            AddNewStock();
        });

        /// <summary>
        /// Search and refresh do the same thing: both restart the list at page 1 with the current
        /// search text.
        /// </summary>
        public ICommand OnSearchUncheckedTyres => new Command(() =>
        {
            SetUncheckedTyresFilter();
        });

        public ICommand OnRefreshUncheckedTyres => new Command(() =>
        {
            SetUncheckedTyresFilter();
        });

        public ICommand OnSelectUncheckedTyre => new Command<TyreOverview>((TyreOverview Tyre) =>
        {
            SelectUncheckedTyre(Tyre);
        });

        public ICommand OnSearchCheckedTyres => new Command(() =>
        {
            SetCheckedTyresFilter();
        });

        public ICommand OnRefreshCheckedTyres => new Command(() =>
        {
            SetCheckedTyresFilter();
        });

        public ICommand OnSearchInvalidTyres => new Command(() =>
        {
            SetInvalidTyresFilter();
        });

        public ICommand OnRefreshInvalidTyres => new Command(() =>
        {
            SetInvalidTyresFilter();
        });

        public ICommand OnSearchNotFoundTyres => new Command(() =>
        {
            SetNotFoundTyresFilter();
        });

        /// <summary>
        /// The checked and invalid lists both uncheck through SelectCheckedTyre; the flag chooses
        /// which other list is reloaded afterwards.
        /// </summary>
        public ICommand OnSelectCheckedTyre => new Command<TyreOverview>((TyreOverview tyre) =>
        {
            SelectCheckedTyre(tyre, true);
        });

        public ICommand OnSelectInvalidTyre => new Command<TyreOverview>((TyreOverview tyre) =>
        {
            SelectCheckedTyre(tyre, false);
        });

        /// <summary>
        /// The parameter is a TyreAddBindingStockTake from TyresNotFound, not a TyreOverview like
        /// the other select commands.
        /// </summary>
        public ICommand OnSelectNotFoundTyre => new Command<TyreAddBindingStockTake>((TyreAddBindingStockTake tyre) =>
        {
            SelectNotFoundTyre(tyre);
        });

        public StocktakeViewModel(IStocktakeService stocktakeService, ISettingsService settingsService, ITyreService tyreService)
        {
            _stocktakeService = stocktakeService;
            _settingsService = settingsService;
            _tyreService = tyreService;

            UncheckedTyres = new ObservableCollection<TyreOverview>();
            CheckedTyres = new ObservableCollection<TyreOverview>();
            InvalidTyres = new ObservableCollection<TyreOverview>();
            TyresNotFound = new ObservableCollection<TyreAddBindingStockTake>();
        }

        /// <summary>
        /// navigationData must be a StocktakeParamenter. Any other object makes the as-cast null,
        /// and the Site assignment then throws a NullReferenceException.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            CanDelete = false;
            var data = navigationData as StocktakeParamenter;
            // Site must be set before the lists load, because all three paged loaders read
            // Site.Id.
            Site = data.Site;
            stockTakeId = data.Stocktake.Id;
            // The passed-in stocktake is shown and drives the permission flags until the server
            // copy arrives. GetStocktake is async void, so InitializeAsync returns before the
            // reload finishes.
            Stocktake = data.Stocktake;
            GetStocktake();

            // RefreshSite true gives NavigatingFromTyreAdd false, and false gives true.
            if (data.RefreshSite)
            {
                NavigatingFromTyreAdd = false;
            }
            else
            {
                NavigatingFromTyreAdd = true;
            }
        }

        /// <summary>
        /// Shows a tab of StocktakeView: 0 overview, 1 unchecked, 2 checked, 3 invalid location, 4 not loaded.
        /// </summary>
        public void ChangeTab(int tab) => MessagingCenter.Send(this, nameof(ChangeTab), tab);

        /// <summary>
        /// Opens the site page for Site.Id and then removes the last back-stack entry twice. A
        /// successful delete or submit, and a resync after a failed submit, repeat the same three
        /// steps.
        /// </summary>
        public ICommand OnBack => new Command(async () =>
        {
            await NavigationService.NavigateToAsync<SiteViewModel>(Site.Id);
            await NavigationService.RemoveLastFromBackStackAsync();
            await NavigationService.RemoveLastFromBackStackAsync();
        });

        /// <summary>
        /// On success, the new stocktake is assigned before the lists are rebuilt, because the
        /// paged loaders choose their query arguments from Stocktake.Status. The four filter calls
        /// start loads without awaiting them, so IsBusy turns false before the lists are filled;
        /// the per-list loading flags cover that gap.
        /// </summary>
        public async void GetStocktake()
        {
            IsBusy = true;
            ResponseObject<Stocktake> response = await _stocktakeService.Get(_settingsService.AuthAccessToken, stockTakeId);
            if (response.IsSuccess)
            {
                Stocktake = response.Data;
                SetNotFoundTyresFilter();
                SetCheckedTyresFilter();
                SetInvalidTyresFilter();
                SetUncheckedTyresFilter();
            }
            else
            {
                // A failed fetch keeps the previous Stocktake and lists and only shows the service
                // message.
                UserDialogs.Instance.Alert(response.Message, "Error");
            }
            IsBusy = false;
        }

        /// <summary>
        /// Clearing first means a missing stocktake, AdditionalData or TyresToAdd leaves an empty
        /// list rather than stale entries.
        /// </summary>
        public void SetNotFoundTyresFilter()
        {
            TyresNotFound = new ObservableCollection<TyreAddBindingStockTake>();
            if (Stocktake == null || Stocktake.AdditionalData == null || Stocktake.AdditionalData.TyresToAdd == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(NotFoundTyresSearch))
            {
                TyresNotFound = new ObservableCollection<TyreAddBindingStockTake>(Stocktake.AdditionalData.TyresToAdd);
                return;
            }

            // Both sides are lowercased before Contains. For example, the search "ab1" matches the
            // serial "XAB12".
            TyresNotFound = new ObservableCollection<TyreAddBindingStockTake>(Stocktake.AdditionalData.TyresToAdd.Where(x => x.Serial.ToLower().Contains(NotFoundTyresSearch.ToLower())));
        }

        /// <summary>
        /// A new empty collection replaces the old one instead of being cleared, so bound views
        /// receive a single property change and then the appended rows.
        /// </summary>
        public void SetUncheckedTyresFilter()
        {
            _uncheckedTyresPage = 1;
            UncheckedTyres = new ObservableCollection<TyreOverview>();
            GetUncheckedTyres();
        }

        /// <summary>
        /// Stops when the last page is already loaded or a load is running. Before any result
        /// exists the ?. comparison is null &lt;= n, which is false, so loading goes ahead. With
        /// PageCount 3, page 2 moves on to page 3, and page 3 stops.
        /// </summary>
        public void LoadMoreUncheckedTyres()
        {
            if (UncheckedTyresPagedResult?.PageCount <= _uncheckedTyresPage || UncheckedTyresLoading)
            {
                return;
            }

            _uncheckedTyresPage++;
            GetUncheckedTyres();
        }

        private async void GetUncheckedTyres()
        {
            UncheckedTyresLoading = true;
            // The previous token is cancelled before a new source replaces it; the cancelled call
            // adds nothing and leaves the loading flag to the newer one.
            uncheckedCts?.Cancel();
            var tokenSource = uncheckedCts = new CancellationTokenSource();

            // In-progress stocktake: site id set, false in the slot after stockTakeId, and null in
            // the slot after that. Completed stocktake: no site id, true and false in those slots.
            bool? isEmpty = false;
            int? siteId = Site.Id;
            bool? isInCurrentSite = null;
            if (Stocktake.Status == StockTakeStatus.Completed)
            {
                isEmpty = true;
                siteId = null;
                isInCurrentSite = false;
            }

            try
            {
                ResponseObject<PagedResult<TyreOverview>> response = await _tyreService.GetTyresOverview(
                    _settingsService.AuthAccessToken,
                    _uncheckedTyresPage,
                    pageSize,
                    UncheckedTyresSearch,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    siteId,
                    null,
                    null,
                    stockTakeId,
                    isEmpty,
                    null,
                    isInCurrentSite,
                    null,
                    tokenSource.Token);

                // This return covers a request that was superseded but whose call still completed
                // normally. A call that threw TaskCanceledException is handled by the catch below
                // instead.
                if (tokenSource.IsCancellationRequested)
                {
                    return;
                }
                if (response.IsSuccess)
                {
                    UncheckedTyresPagedResult = response.Data;

                    // Rows are merged by Id, so a tyre already shown is not added twice. For
                    // example, if page 2 starts with a tyre that was last on page 1 after the
                    // server list shifted, that tyre is skipped. Each check scans the whole
                    // collection.
                    foreach (TyreOverview tyre in UncheckedTyresPagedResult.Data)
                    {
                        if (UncheckedTyres.FirstOrDefault(x => x.Id == tyre.Id) == null)
                        {
                            UncheckedTyres.Add(tyre);
                        }
                    }
                }
                else if (_uncheckedTyresPage > 1)
                {
                    // A next page that failed is asked for again on the next load.
                    _uncheckedTyresPage--;
                }
            }
            catch (TaskCanceledException) { }
            // Runs after success, failure and cancellation, but clears the loading flag only for
            // the latest request. A failed response leaves the list as it was.
            if (uncheckedCts == tokenSource)
            {
                UncheckedTyresLoading = false;
            }
        }

        /// <summary>
        /// Runs only when the user confirms and the tyre is not null. The line is removed using
        /// tyre.Id and stockTakeId. On success the checked list is always reloaded; valid true then
        /// reloads the unchecked list, and false reloads the invalid list.
        /// </summary>
        public void SelectCheckedTyre(TyreOverview tyre, bool valid)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = "Are you sure you want to uncheck this tyre?",
                OkText = "Yes",
                CancelText = "No",
                OnAction = async (result) =>
                {
                    if (result && tyre != null)
                    {
                        // Progress is hidden before the result is handled, so any alert from
                        // HandleResyncStockTake appears without the progress overlay.
                        ShowProgress("Unchecking Tyre...");
                        ResponseObject<Stocktake> response = await _stocktakeService.RemoveLine(_settingsService.AuthAccessToken, tyre.Id, stockTakeId);
                        HideProgress();
                        if (response.IsSuccess)
                        {
                            Stocktake = response.Data;
                            SetCheckedTyresFilter();
                            if (valid)
                            {
                                SetUncheckedTyresFilter();
                            }
                            else
                            {
                                SetInvalidTyresFilter();
                            }
                        }
                        else
                        {
                            HandleResyncStockTake(response.Message, false);
                        }
                    }
                }
            });
        }

        public void SetCheckedTyresFilter()
        {
            _checkedTyresPage = 1;
            CheckedTyres = new ObservableCollection<TyreOverview>();
            GetCheckedTyres();
        }

        public void LoadMoreCheckedTyres()
        {
            if (CheckedTyresPagedResult?.PageCount <= _checkedTyresPage || CheckedTyresLoading)
            {
                return;
            }

            _checkedTyresPage++;
            GetCheckedTyres();
        }

        /// <summary>
        /// Follows the same cancel, merge and page rollback steps as GetUncheckedTyres. Here the
        /// slot after stockTakeId is fixed at true, the slot two after it is true, and the
        /// status-dependent value goes into the last slot before the token: null in progress, false
        /// when Completed.
        /// </summary>
        private async void GetCheckedTyres()
        {
            CheckedTyresLoading = true;
            checkedCts?.Cancel();
            var tokenSource = checkedCts = new CancellationTokenSource();

            // A completed stocktake drops the site id, as in the other two loaders.
            int? siteId = Site.Id;
            bool? isInCurrentSite = null;
            if (Stocktake.Status == StockTakeStatus.Completed)
            {
                siteId = null;
                isInCurrentSite = false;
            }

            try
            {
                ResponseObject<PagedResult<TyreOverview>> response = await _tyreService.GetTyresOverview(
                    _settingsService.AuthAccessToken,
                    _checkedTyresPage,
                    pageSize,
                    CheckedTyresSearch,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    siteId,
                    null,
                    null,
                    stockTakeId,
                    true,
                    null,
                    true,
                    isInCurrentSite,
                    tokenSource.Token);

                if (tokenSource.IsCancellationRequested)
                {
                    return;
                }
                if (response.IsSuccess)
                {
                    CheckedTyresPagedResult = response.Data;

                    foreach (TyreOverview tyre in CheckedTyresPagedResult.Data)
                    {
                        if (CheckedTyres.FirstOrDefault(x => x.Id == tyre.Id) == null)
                        {
                            CheckedTyres.Add(tyre);
                        }
                    }
                }
                else if (_checkedTyresPage > 1)
                {
                    // A next page that failed is asked for again on the next load.
                    _checkedTyresPage--;
                }
            }
            catch (TaskCanceledException) { }
            // Only the latest request clears the flag; a superseded one leaves it to its
            // replacement.
            if (checkedCts == tokenSource)
            {
                CheckedTyresLoading = false;
            }
        }

        /// <summary>
        /// After the user confirms, the tyre is added as a stocktake line with IncorrectLocation
        /// false. tyre.LifeId must have a value, because .Value on an empty Nullable throws
        /// InvalidOperationException inside the dialog callback. On success the checked and
        /// unchecked lists are reloaded; the invalid list is left alone.
        /// </summary>
        public void SelectUncheckedTyre(TyreOverview tyre)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = "Are you sure you want to check this tyre?",
                OkText = "Yes",
                CancelText = "No",
                OnAction = async (result) =>
                {
                    if (result && tyre != null)
                    {
                        ShowProgress("Checking Tyre...");
                        ResponseObject<Stocktake> response = await _stocktakeService.AddLine(_settingsService.AuthAccessToken, stockTakeId, new StockTakeLineBinding
                        {
                            TyreId = tyre.Id,
                            TyreLifeId = tyre.LifeId.Value,
                            IncorrectLocation = false,
                            StockTakeId = stockTakeId
                        });
                        HideProgress();
                        if (response.IsSuccess)
                        {
                            Stocktake = response.Data;
                            SetCheckedTyresFilter();
                            SetUncheckedTyresFilter();
                        }
                        else
                        {
                            HandleResyncStockTake(response.Message, false);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Same reset-and-load pattern as SetUncheckedTyresFilter, for the invalid-location list.
        /// </summary>
        public void SetInvalidTyresFilter()
        {
            _invalidTyresPage = 1;
            InvalidTyres = new ObservableCollection<TyreOverview>();
            GetInvalidTyres();
        }

        /// <summary>
        /// Same bounds check as LoadMoreUncheckedTyres, against InvalidTyresPagedResult.PageCount
        /// and InvalidTyresLoading.
        /// </summary>
        public void LoadMoreInvalidTyres()
        {
            if (InvalidTyresPagedResult?.PageCount <= _invalidTyresPage || InvalidTyresLoading)
            {
                return;
            }

            _invalidTyresPage++;
            GetInvalidTyres();
        }

        /// <summary>
        /// After stockTakeId this query passes true three times. The last value before the token
        /// depends on status: null with the site id in progress, true with no site id when
        /// Completed.
        /// </summary>
        private async void GetInvalidTyres()
        {
            InvalidTyresLoading = true;
            invalidCts?.Cancel();
            var tokenSource = invalidCts = new CancellationTokenSource();

            int? siteId = Site.Id;
            bool? isInStockTake = null;
            if (Stocktake.Status == StockTakeStatus.Completed)
            {
                siteId = null;
                isInStockTake = true;
            }

            try
            {
                ResponseObject<PagedResult<TyreOverview>> response = await _tyreService.GetTyresOverview(
                    _settingsService.AuthAccessToken,
                    _invalidTyresPage,
                    pageSize,
                    InvalidTyresSearch,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    siteId,
                    null,
                    null,
                    stockTakeId,
                    true,
                    true,
                    true,
                    isInStockTake,
                    tokenSource.Token);

                if (tokenSource.IsCancellationRequested)
                {
                    return;
                }
                if (response.IsSuccess)
                {
                    InvalidTyresPagedResult = response.Data;

                    foreach (TyreOverview tyre in InvalidTyresPagedResult.Data)
                    {
                        if (InvalidTyres.FirstOrDefault(x => x.Id == tyre.Id) == null)
                        {
                            InvalidTyres.Add(tyre);
                        }
                    }
                }
                else if (_invalidTyresPage > 1)
                {
                    // A next page that failed is asked for again on the next load.
                    _invalidTyresPage--;
                }
            }
            catch (TaskCanceledException) { }
            if (invalidCts == tokenSource)
            {
                InvalidTyresLoading = false;
            }
        }

        /// <summary>
        /// A Completed stocktake needs sites.manage; otherwise sites.stocktake.create is also
        /// enough. For example, a user with only sites.stocktake.create can delete an in-progress
        /// stocktake but not a completed one.
        /// </summary>
        private void CalculateCanDelete()
        {
            if (Stocktake == null)
            {
                CanDelete = false;
                return;
            }

            if (Stocktake.Status == StockTakeStatus.Completed)
            {
                CanDelete = _settingsService.HasPermission("sites.manage");
            }
            else
                CanDelete = _settingsService.HasPermission("sites.manage") ||
                            _settingsService.HasPermission("sites.stocktake.create");
        }

        /// <summary>
        /// Uses the same permission pair as CalculateCanDelete, but a Completed stocktake can never
        /// be modified, whatever the user's permissions.
        /// </summary>
        private void CalculateCanModifyStocktake()
        {
            if (Stocktake == null)
            {
                CanModifyStocktake = false;
                return;
            }

            if (Stocktake.Status == StockTakeStatus.Completed)
            {
                CanModifyStocktake = false;
                return;
            }

            CanModifyStocktake = _settingsService.HasPermission("sites.manage") ||
                                 _settingsService.HasPermission("sites.stocktake.create");
        }

        /// <summary>
        /// Despite the name, this returns as soon as the confirm dialog is shown. The async work
        /// runs in OnAction. A failed delete only shows an error alert and does not go through
        /// HandleResyncStockTake.
        /// </summary>
        private void OnDeleteAsync()
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = "Are you sure you want to delete this stocktake?",
                OkText = "Yes",
                CancelText = "No",
                OnAction = async (result) =>
                {
                    if (result)
                    {
                        ShowProgress("Deleting Stocktake...");
                        ResponseObject<Stocktake> response = await _stocktakeService.Delete(_settingsService.AuthAccessToken, stockTakeId);
                        HideProgress();

                        if (response.IsSuccess)
                        {
                            await NavigationService.NavigateToAsync<SiteViewModel>(Site.Id);
                            await NavigationService.RemoveLastFromBackStackAsync();
                            await NavigationService.RemoveLastFromBackStackAsync();
                        }
                        else
                        {
                            UserDialogs.Instance.Alert(response.Message, "Error");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// A failed submit passes fromSubmit true, so a resync message also reloads the stocktake
        /// and leaves for the site page.
        /// </summary>
        private void OnSubmitAsync()
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = "Are you sure you want to submit this stocktake?",
                OkText = "Yes",
                CancelText = "No",
                OnAction = async (result) =>
                {
                    if (result)
                    {
                        ShowProgress("Submitting Stocktake...");
                        ResponseObject<Stocktake> response = await _stocktakeService.Submit(_settingsService.AuthAccessToken, stockTakeId);
                        HideProgress();

                        if (response.IsSuccess)
                        {
                            await NavigationService.NavigateToAsync<SiteViewModel>(Site.Id);
                            await NavigationService.RemoveLastFromBackStackAsync();
                            await NavigationService.RemoveLastFromBackStackAsync();
                        }
                        else
                        {
                            HandleResyncStockTake(response.Message, true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// "Create Tyre" is offered only with tyres.manage and when the entry has no TyreId.
        /// "Remove Tyre" is offered only while CanModifyStocktake is true. For example, a completed
        /// stocktake entry that already has a TyreId gives no options, and only the alert is shown.
        /// </summary>
        private void SelectNotFoundTyre(TyreAddBindingStockTake tyre)
        {
            System.Collections.Generic.List<ActionSheetOption> options = new System.Collections.Generic.List<ActionSheetOption>();

            if (CanManageTyres)
            {
                if (!tyre.TyreId.HasValue)
                {
                    options.Add(new ActionSheetOption("Create Tyre", () =>
                    {
                        CreateTyre(tyre);
                    }));
                }
            }

            if (CanModifyStocktake)
            {
                options.Add(new ActionSheetOption("Remove Tyre", () =>
                {
                    RemoveTyre(tyre);
                }));
            }

            if (options.Count == 0)
            {
                UserDialogs.Instance.Alert("Not action available");
                return;
            }

            // The Cancel option does nothing; it only closes the sheet.
            UserDialogs.Instance.ActionSheet(new ActionSheetConfig
            {
                Title = $"'{tyre.Serial}' Options",
                Options = options,
                Cancel = new ActionSheetOption("Cancel", () =>
                {
                })
            });
        }

        /// <summary>
        /// On success the entry is removed from the visible not-found list directly, and none of
        /// the paged lists are queried again.
        /// </summary>
        private void RemoveTyre(TyreAddBindingStockTake tyre)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = "Are you sure you want to remove this tyre?",
                OkText = "Yes",
                CancelText = "No",
                OnAction = async (result) =>
                {
                    if (result)
                    {
                        ShowProgress("Removing Tyre...");
                        ResponseObject<Stocktake> response = await _stocktakeService.RemoveTyre(_settingsService.AuthAccessToken, stockTakeId, tyre);
                        HideProgress();
                        if (response.IsSuccess)
                        {
                            Stocktake = response.Data;
                            TyresNotFound.Remove(tyre);
                        }
                        else
                        {
                            HandleResyncStockTake(response.Message, false);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Runs without a confirmation step. On success the not-found, checked and invalid lists
        /// are reloaded; the unchecked list is not.
        /// </summary>
        private async void CreateTyre(TyreAddBindingStockTake tyre)
        {
            ShowProgress("Creating Tyre...");
            ResponseObject<Stocktake> response = await _stocktakeService.CreateTyre(_settingsService.AuthAccessToken, stockTakeId, tyre);
            HideProgress();
            if (response.IsSuccess)
            {
                Stocktake = response.Data;
                SetNotFoundTyresFilter();
                SetCheckedTyresFilter();
                SetInvalidTyresFilter();
            }
            else
            {
                HandleResyncStockTake(response.Message, false);
            }
        }

        /// <summary>
        /// Opens the tyre search as a modal and hands it callbacks for cancel and select. Selecting
        /// a tyre asks for confirmation and then adds it as a line with IncorrectLocation true;
        /// declining leaves the modal open. tyre.LifeId must have a value, as in
        /// SelectUncheckedTyre.
        /// </summary>
        private async void AddInvalidStock()
        {
            TyreSearchParameter data = new TyreSearchParameter
            {
                Site = Site,
                ExcludeSite = true,
                HideSiteFilter = true,
                StocktakeFound = false,
                StocktakeId = stockTakeId,
                OnCancel = () =>
                {
                    // The PopModal task is discarded, so the cancel callback returns without
                    // waiting for the modal to close.
                    _ = NavigationService.PopModal(true);
                },

                OnSelect = (TyreOverview tyre) =>
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Message = $"Are you sure you want to add tyre '{tyre.Serial}' as invalid stock?",
                        OkText = "Yes",
                        CancelText = "No",
                        OnAction = async (result) =>
                        {
                            if (result)
                            {
                                ShowProgress("Adding Tyre...");
                                ResponseObject<Stocktake> response = await _stocktakeService.AddLine(_settingsService.AuthAccessToken, stockTakeId, new StockTakeLineBinding
                                {
                                    TyreId = tyre.Id,
                                    TyreLifeId = tyre.LifeId.Value,
                                    IncorrectLocation = true,
                                    StockTakeId = stockTakeId
                                });
                                HideProgress();
                                if (response.IsSuccess)
                                {
                                    Stocktake = response.Data;
                                    SetInvalidTyresFilter();
                                    // The invalid list reload is started before the modal is
                                    // popped and is not awaited.
                                    await NavigationService.PopModal(true);
                                }
                                else
                                {
                                    // On failure the modal is closed first, so the alert and any
                                    // reload from HandleResyncStockTake happen on this page.
                                    await NavigationService.PopModal(true);
                                    HandleResyncStockTake(response.Message, false);
                                }
                            }
                        }
                    });
                }
            };
            await NavigationService.OpenModalAsync<TyreSearchViewModel>(data, true);
        }

        /// <summary>
        /// Passes the current Site and Stocktake objects to the add-tyre page. Nothing here reloads
        /// the lists when that page returns.
        /// </summary>
        private async void AddNewStock()
        {
            await NavigationService.NavigateToAsync<AddTyreViewModel>(new AddTyreNavigationParameters
            {
                Site = Site,
                Stocktake = Stocktake
            });
        }

        /// <summary>
        /// The branch is chosen by whether the message contains "Refreshing your stocktake...".
        /// That case gets an untitled alert and a reload, plus the move to the site page when
        /// fromSubmit is true; any other message is shown as an error. The alert is not awaited, so
        /// the reload and navigation start while it is still on screen.
        /// </summary>
        public async void HandleResyncStockTake(string message, bool fromSubmit = false)
        {
            if (message.Contains("Refreshing your stocktake..."))
            {
                UserDialogs.Instance.Alert(message);
                GetStocktake();
                if (fromSubmit)
                {
                    await NavigationService.NavigateToAsync<SiteViewModel>(Site.Id);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
            }
            else
            {
                UserDialogs.Instance.Alert(message, "Error");
            }
        }

        /// <summary>
        /// Evaluated on each read without a change notification. SelectNotFoundTyre reads it when
        /// it builds the option list.
        /// </summary>
        public bool CanManageTyres => _settingsService.HasPermission("tyres.manage");
    }
}
