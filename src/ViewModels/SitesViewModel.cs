/*
 * Shows a paged, filterable list of sites. The filters are site type, status, recent stocktake and
 * search text. Changing a filter calls Reload, and SetFilter then starts over from page 1 with an
 * empty DisplaySites before fetching. LoadNext adds later pages as the user scrolls. Each GetSites
 * call cancels the one before it through the shared cts field, so only the newest request adds
 * sites or clears IsBusy. The initialized flag stops filter changes from reloading until
 * InitializeAsync has made the first load itself. Site types are fetched until one request
 * succeeds, then kept.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Helpers;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    public class SitesViewModel : ViewModelBase
    {
        #region Variables

        private ObservableCollection<SiteType> _siteTypes;

        private ObservableCollection<Site> _sites;

        private ObservableCollection<KeyValuePair<string, bool?>> _activeOptions;
        private KeyValuePair<string, bool?> _selectedActiveOption;

        private SiteType _selectedSiteType;

        private ObservableCollection<Site> _displaySites;

        private ObservableCollection<KeyValuePair<string, bool?>> _inspectedOptions;
        private KeyValuePair<string, bool?> _selectedInspectionOption;

        private bool _toggled;
        private string _searchText;
        private bool _isPaging;

        /// <summary>
        /// One-based page number. With pageSize 30, page 3 asks for items 61 to 90.
        /// </summary>
        private int page = 1;
        private readonly int pageSize = 30;

        /// <summary>
        /// The last page result that came back successfully. Its Total is compared with
        /// DisplaySites.Count to decide whether LoadNext should fetch more.
        /// </summary>
        private PagedResult<Site> pageResult;

        /// <summary>
        /// False until InitializeAsync completes. SetFilter ignores calls without the override flag
        /// while it is false.
        /// </summary>
        private bool initialized = false;

        private readonly ISitesService _sitesService;
        private readonly ISiteTypesService _siteTypesService;
        private readonly ISettingsService _settingsService;

        #endregion
        #region Getters & Setters

        public ObservableCollection<SiteType> SiteTypes
        {
            get => _siteTypes;
            set
            {
                _siteTypes = value;
                RaisePropertyChanged(() => SiteTypes);
            }
        }

        public ObservableCollection<Site> Sites
        {
            get => _sites;
            set
            {
                _sites = value;
                RaisePropertyChanged(() => Sites);
            }
        }

        public ObservableCollection<KeyValuePair<string, bool?>> ActiveOptions
        {
            get => _activeOptions;
            set
            {
                _activeOptions = value;
                RaisePropertyChanged(() => ActiveOptions);
            }
        }

        public KeyValuePair<string, bool?> SelectedActiveOption
        {
            get => _selectedActiveOption;
            set
            {
                _selectedActiveOption = value;
                RaisePropertyChanged(() => SelectedActiveOption);
                // The reload is not awaited, so the setter returns at once. Before InitializeAsync
                // finishes, SetFilter returns early, so the constructor defaults do not start a
                // load.
                Reload();
            }
        }

        public SiteType SelectedSiteType
        {
            get => _selectedSiteType;
            set
            {
                _selectedSiteType = value;
                RaisePropertyChanged(() => SelectedSiteType);
                Reload();
            }
        }

        public ObservableCollection<Site> DisplaySites
        {
            get => _displaySites;
            set
            {
                _displaySites = value;
                RaisePropertyChanged(() => DisplaySites);
            }
        }

        public ObservableCollection<KeyValuePair<string, bool?>> InspectedOptions
        {
            get => _inspectedOptions;
            set
            {
                _inspectedOptions = value;
                RaisePropertyChanged(() => InspectedOptions);
            }
        }

        public KeyValuePair<string, bool?> SelectedInspectionOption
        {
            get => _selectedInspectionOption;
            set
            {
                _selectedInspectionOption = value;
                RaisePropertyChanged(() => SelectedInspectionOption);
                Reload();
            }
        }

        public bool Toggled
        {
            get => _toggled;
            set
            {
                _toggled = value;
                RaisePropertyChanged(() => Toggled);
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                RaisePropertyChanged(() => SearchText);
                if (string.IsNullOrEmpty(SearchText))
                {
                    // Only clearing the text reloads, which shows the unfiltered list again. Typed
                    // text waits for OnSearch.
                    Reload();
                }
            }
        }

        public bool IsPaging
        {
            get => _isPaging;
            set
            {
                _isPaging = value;
                RaisePropertyChanged(() => IsPaging);
            }
        }

        public bool CanViewSites => _settingsService.HasPermission("sites.view");
        #endregion

        #region Commands

        public ICommand OnSearch => new Command(() =>
        {
            Reload();
        });

        public ICommand OnSelect => new Command<Site>(async (site) =>
        {
            // Passes the site's Id as the navigation data for the site page.
            await NavigationService.NavigateToAsync<SiteViewModel>(site.Id);
        });

        public ICommand OnRefresh => new Command(() =>
        {
            Reload();
        });

        #endregion

        public SitesViewModel(ISettingsService settingsService, ISiteTypesService siteTypesService, ISitesService sitesService)
        {
            _settingsService = settingsService;
            _sitesService = sitesService;
            _siteTypesService = siteTypesService;
            
            // The selected filters are set through their fields, not their properties, so building
            // the object starts no reload.
            _selectedSiteType = null;

            _inspectedOptions = new ObservableCollection<KeyValuePair<string, bool?>>
            {
                new KeyValuePair<string, bool?>("Recent Stocktake: All", null),
                new KeyValuePair<string, bool?>("Recent Stocktake: Yes", true),
                new KeyValuePair<string, bool?>("Recent Stocktake: No", false)
            };
            _selectedInspectionOption = InspectedOptions[0];

            _activeOptions = new ObservableCollection<KeyValuePair<string, bool?>>
            {
                new KeyValuePair<string, bool?>("Status: All", null),
                new KeyValuePair<string, bool?>("Status: Active", true),
                new KeyValuePair<string, bool?>("Status: Inactive", false)
            };
            // The list starts filtered to active sites, with all recent-stocktake states allowed.
            _selectedActiveOption = ActiveOptions[1];

            DisplaySites = new ObservableCollection<Site>();
        }

        public async override Task InitializeAsync(object navigationData)
        {
            // Reset first, so filter changes made while this runs do not start reloads of their
            // own.
            initialized = false;
            // The override runs the first page load even though initialized is still false.
            await SetFilter(true);
            await GetData();
            initialized = true;
        }

        public async Task GetData()
        {
            // With a single task, WhenAll completes when the site-type load does.
            await Task.WhenAll(new Task[] { GetSiteTypes() });
        }

        private async Task GetSiteTypes()
        {
            // Types are fetched only while none are held. A failed request leaves SiteTypes null,
            // so the next initialization tries again.
            if (SiteTypes == null)
            {
                var response = await _siteTypesService.GetSiteTypes(_settingsService.AuthAccessToken);
                if (response.IsSuccess)
                {
                    SiteTypes = new ObservableCollection<SiteType>(response.Data.OrderBy(x => x.Name));
                }
            }
        }

        /// <summary>
        /// Fire and forget: callers, including property setters, return before the reload finishes.
        /// </summary>
        private async void Reload() => await SetFilter();

        public async Task SetFilter(bool overide = false)
        {
            if (!overide && !initialized)
            {
                return;
            }

            IsBusy = true;

            page = 1;
            // Assigning a new collection raises DisplaySites, so the list rebinds empty instead of
            // having items removed one by one.
            DisplaySites = new ObservableCollection<Site>();

            await GetSites();
        }

        /// <summary>
        /// Called when the user scrolls to the list end. It is skipped while any load holds IsBusy,
        /// while a page is still loading and before a first page has come back. It fetches only
        /// while the server's Total exceeds what is shown: for example, Total 75 with 60 shown
        /// loads page 3.
        /// </summary>
        public async void LoadNext()
        {
            if (!initialized || IsBusy || IsPaging || pageResult == null)
            {
                return;
            }

            if (pageResult.Total > DisplaySites.Count)
            {
                // Set before the first await, so scroll events that arrive while this page loads
                // return at the guard above.
                IsPaging = true;
                // Kept to tell afterwards whether GetSites stored a new result.
                var loaded = pageResult;
                page = page + 1;
                await GetSites();
                // A page that failed or was cancelled leaves pageResult as it was, so page steps
                // back and the next scroll asks for it again, unless a newer filter has meanwhile
                // started again from page 1.
                if (pageResult == loaded && page > 1)
                {
                    page--;
                }
                IsPaging = false;
            }
        }

        #region API-Call

        /// <summary>
        /// Holds the token source of the request in flight, or null when none is running.
        /// </summary>
        CancellationTokenSource cts = null;

        private async Task<bool> GetSites()
        {
            // Cancelling the earlier request stops it from adding its sites after this newer one
            // has cleared the list.
            if (cts != null) cts.Cancel();
            // The local copy keeps this call's own source, because a newer call may replace cts
            // while this one awaits.
            var tokenSource = cts = new CancellationTokenSource();
            try
            {
                // A null site type and a null status or recent-stocktake value mean the server
                // applies no filter for that field.
                var response = await _sitesService.GetSites(
                    _settingsService.AuthAccessToken, 
                    page, 
                    pageSize,
                    SearchText,
                    SelectedSiteType?.Id,
                    SelectedActiveOption.Value,
                    SortOrders.NameAsc,
                    null,
                    SelectedInspectionOption.Value,
                    tokenSource.Token);
                // A call that a newer one cancelled adds nothing and leaves cts and IsBusy to
                // the newer one.
                if (tokenSource.IsCancellationRequested)
                {
                    return true;
                }
                if (response.IsSuccess)
                {
                    pageResult = response.Data;
                    foreach (var site in response.Data.Data)
                    {
                        // Sites are matched by Id, so a site returned on two pages appears only
                        // once.
                        if (DisplaySites.FirstOrDefault(x => x.Id == site.Id) == null)
                        {
                            DisplaySites.Add(site);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // The cancelled paths return true without touching cts or IsBusy. A completed call
                // returns false.
                return true;
            }
            cts = null;

            // Cleared after a failed response too, which leaves the list and pageResult as they
            // were.
            IsBusy = false;
            return false;
        }
        #endregion

    }
}
