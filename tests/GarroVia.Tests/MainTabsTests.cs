/*
 * Exercises the four main tabs through a terminal session: the first page of each list, the next
 * page on scrolling, search and empty search, filters, and add buttons that depend on the
 * signed-in user's permissions. WithMore pads a store list beyond one page and takes the padding
 * out afterwards. ListJob runs the same list scenario for any tab. Screen runs commands and then
 * renders. The store is shared static state, so every row a test adds is removed in a finally
 * block, and later tests see only the seeded data.
 */
using GarroVia.Api;
using GarroVia.Core.Services.APIServices;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Host;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace GarroVia.Tests
{
    public class MainTabsTests
    {
        static Store Store => AppSession.Store;

        static string Screen(Terminal t, params string[] lines)
        {
            // Screen returns the rendered screen, not the run output, so alerts written while the
            // commands run are not part of its result.
            t.Run(lines);
            return t.Show();
        }

        /// <summary>Runs a test with 31 more rows in a store list than a page holds; they go afterwards.</summary>
        static void WithMore<T>(List<T> list, Func<int, T> make, Action test)
        {
            // Thirty-one extra rows mean each padded list holds more than the 30 rows a page
            // shows, whatever was seeded. The scroll in ListJob must therefore load a second page.
            var rows = Enumerable.Range(1, 31).Select(make).ToList();
            list.AddRange(rows);
            try { test(); }
            finally { list.RemoveAll(rows.Contains); }
        }

        /// <summary>A tab's list: first page, the next on scrolling to its end, a search, a search that finds nothing.</summary>
        static void ListJob(Terminal t, string list, string search, string found, string none)
        {
            Assert.Contains($"list {list}: 30 rows", t.Show());
            // The pattern accepts 31 through 99 rows. A list that stays at 30 after scrolling
            // fails, while any larger count within that range passes.
            Assert.Matches($"list {list}: (3[1-9]|[4-9][0-9]) rows", Screen(t, $"scroll {list}"));
            var screen = Screen(t, $"type Search {search}", "enter Search");
            Assert.Contains(found, screen);
            Assert.DoesNotContain($"list {list}: 30 rows", screen);
            // An empty result must not raise an error in the run output. The zero-row count and
            // the empty-state text are then read from the screen.
            Assert.DoesNotContain("error", t.Run("type Search zz-nothing-zz", "enter Search"));
            screen = t.Show();
            Assert.Contains($"list {list}: 0 rows", screen);
            Assert.Contains(none, screen);
            // Clearing the search text, without pressing enter, must bring back the unfiltered
            // first page of 30 rows.
            Assert.Contains($"list {list}: 30 rows", Screen(t, "type Search"));
        }

        [Fact]
        public void SignInOpensMainOnVehiclesWithSizesMakesAndPatternsPreloaded()
        {
            var t = AppSession.Start();
            var sizes = (SizeService)ViewModelLocator.Resolve<ISizeService>();
            var makes = (MakeService)ViewModelLocator.Resolve<IMakeService>();
            var patterns = (PatternService)ViewModelLocator.Resolve<IPatternService>();
            // Clearing the three caches first means the non-null check after sign-in proves that
            // this sign-in loaded them, not an earlier test.
            sizes.SizesCache = null; makes.MakesCache = null; patterns.PatternsCache = null;

            var screen = Screen(t, "type \"User name\" admin", "type Password admin123", "tap Sign in");

            Assert.Contains("tabs: [Vehicles] | Tyres | Tasks | Sites", screen);
            Assert.Contains("toolbar: [{settings}]", screen);
            Assert.Contains("Volvo FH16 | CA 123-456", screen);
            Assert.IsType<MainViewModel>(t.CurrentPage.Parent.BindingContext);
            Assert.True(sizes.SizesCache != null && makes.MakesCache != null && patterns.PatternsCache != null);
            // Matching the store's full size count shows that the whole size list was cached, not
            // just one page.
            Assert.Equal(Store.Sizes.Count, sizes.SizesCache.Count);
        }

        [Fact]
        public void VehiclesListSearchRefreshAndNextPage()
        {
            WithMore(Store.Vehicles, i => new Vehicle { Id = 9000 + i, Name = $"Bulk {i:00}", Registration = $"BK {i:00}" }, () =>
            {
                var t = AppSession.SignedIn();
                ListJob(t, "lvVehicles", "volvo", "Volvo FH16", "NO VEHICLES FOUND");
                // The search is run again before the Volvo FM is added, so the refresh must fetch
                // again with the search still applied. The expected two rows include the added
                // vehicle.
                t.Run("type Search volvo", "enter Search");
                Store.Vehicles.Add(new Vehicle { Id = 9100, Name = "Volvo FM", Registration = "VV 100" });
                try { Assert.Contains("list lvVehicles: 2 rows", Screen(t, "refresh")); }
                finally { Store.Vehicles.RemoveAll(v => v.Id == 9100); }
            });
        }

        [Fact]
        public void TyresListSearchPagingAndAddOnlyWithTyresManage()
        {
            WithMore(Store.Tyres, i => new Tyre { Id = 9000 + i, Serial = $"BULK{i:00}", SizeId = 1, Lives = { new Life { Id = 9000 + i, PatternId = 1 } }, Location = new TyreLocation { Type = LocationType.None } }, () =>
            {
                var t = AppSession.SignedIn();
                Assert.Contains("[+]", Screen(t, "tab Tyres"));
                ListJob(t, "lvTyres", "MCH1001", "MCH1001 | Casing - | Michelin", "NO TYRES FOUND");
            });
            // This sign-in runs after WithMore has removed its rows. Under the second account the
            // Tyres tab shows no add button, so the button follows that account's permissions.
            Assert.DoesNotContain("[+]", Screen(AppSession.Start("thabo", "thabo123"), "tab Tyres"));
        }

        [Fact]
        public void TasksListSearchPagingAndAddOnlyWithTasksCreate()
        {
            WithMore(Store.Tasks, i => new TaskItem { Id = 9000 + i, ProcessId = Guid.NewGuid(), Title = $"Bulk {i:00}", AssignedToId = AppSession.AdminId, CreatedBy = AppSession.AdminId, CreatedDate = Store.DataDate }, () =>
            {
                var t = AppSession.SignedIn();
                Assert.Contains("[+]", Screen(t, "tab Tasks"));
                ListJob(t, "lvlTasks", "Bulk 07", "Bulk 07 | Start Date", "NO TASKS FOUND");
            });
            Assert.DoesNotContain("[+]", Screen(AppSession.Start("thabo", "thabo123"), "tab Tasks"));
        }

        [Fact]
        public void SitesListSearchAndPaging()
        {
            WithMore(Store.Sites, i => new Site { Id = 9000 + i, Name = $"Bulk {i:00}", SiteTypeId = 1 }, () =>
            {
                var t = AppSession.SignedIn();
                t.Run("tab Sites");
                ListJob(t, "lvSites", "durban", "Durban Tyre Workshop | Workshop | Last stocktake: | Never", "NO SITES FOUND");
            });
        }

        [Fact]
        public void SitesNextPageWaitsForAFirstPageAndForThePageStillLoadingAndComesAgainAfterAFailure()
        {
            WithMore(Store.Sites, i => new Site { Id = 9000 + i, Name = $"Bulk {i:00}", SiteTypeId = 1 }, () =>
            {
                var t = AppSession.SignedIn();
                // The user is taken out of the store under the session's token while the app still
                // holds that token, so every call fails until the same user is put back.
                var token = SettingsService.Instance.AuthAccessToken;
                var user = Store.AccessTokens[token];
                Store.AccessTokens.Remove(token);
                t.Run("tab Sites");
                var vm = (SitesViewModel)t.CurrentPage.BindingContext;
                // LoadNext runs on the UI thread through OnUi before any first page has loaded,
                // and it must not raise an error.
                Assert.DoesNotContain("error", t.OnUi(() => vm.LoadNext()));

                Store.AccessTokens[token] = user;
                Assert.Contains("list lvSites: 30 rows", Screen(t, "refresh lvSites"));
                Store.AccessTokens.Remove(token);
                // With the token removed, the next-page load started by this scroll fails. Once
                // the token is restored, two LoadNext calls in one UI turn must end with every
                // active site listed. So the failed page must be fetched again, with no page
                // skipped or doubled.
                t.Run("scroll lvSites");
                Store.AccessTokens[token] = user;
                t.OnUi(() => { vm.LoadNext(); vm.LoadNext(); });
                Assert.Contains("list lvSites: " + Rows(Store.Sites.Count(x => x.IsActive)), t.Show());
            });
        }

        /// <summary>
        /// Returns "1 row" for exactly one, and the plural otherwise, including "0 rows".
        /// </summary>
        static string Rows(int n) => n == 1 ? "1 row" : $"{n} rows";

        [Fact]
        public void EachFilterNarrowsTheListAndItsClearButtonWidensItAgain()
        {
            var t = AppSession.SignedIn();
            var mining = Store.Fleets.First(f => f.Name == "Mining").Id;
            // The first pick leaves the filter menu open, and the vehicle list narrows to active
            // vehicles in the Mining fleet.
            var screen = Screen(t, "tap filter", "pick Fleet Mining");
            Assert.Contains("-- menu --", screen);
            Assert.Contains("list lvVehicles: " + Rows(Store.Vehicles.Count(v => v.IsActive && v.FleetId == mining)), screen);
            // Close clears the fleet filter, but the default status filter still hides inactive
            // vehicles. Choosing Status All afterwards shows every vehicle in the store.
            Assert.Contains("list lvVehicles: " + Rows(Store.Vehicles.Count(v => v.IsActive)), Screen(t, "tap close"));
            Assert.Contains("list lvVehicles: " + Rows(Store.Vehicles.Count), Screen(t, "pick Status All"));
            // A second tap on filter hides the menu again.
            Assert.DoesNotContain("-- menu --", Screen(t, "tap filter"));

            var size = Store.Sizes.First(x => x.Name.StartsWith("215")).Id;
            // Status All is picked before the size, so the expected count covers every tyre of
            // that size, active or not. Closing then shows every tyre.
            screen = Screen(t, "tab Tyres", "tap filter", "pick Status All", "pick Size 215");
            Assert.Contains("list lvTyres: " + Rows(Store.Tyres.Count(x => x.SizeId == size)), screen);
            Assert.Contains("list lvTyres: " + Rows(Store.Tyres.Count), Screen(t, "tap close"));

            // The expected task list keeps one row per process, the one with the highest id. That
            // row counts only if it is active and assigned to someone.
            var latest = Store.Tasks.GroupBy(x => x.ProcessId).Select(g => g.MaxBy(x => x.Id)).Where(x => x.IsActive && x.AssignedToId != null).ToList();
            screen = Screen(t, "tab Tasks", "tap filter", "tap close");
            // After close, Assigned To shows no choice, yet the list still holds only the latest
            // active assigned tasks.
            Assert.Contains("picker Assigned To: (none)", screen);
            Assert.Contains("list lvlTasks: " + Rows(latest.Count), screen);
            Assert.Contains("list lvlTasks: " + Rows(latest.Count(x => x.Priority == Priority.High)), Screen(t, "pick Priority High"));

            screen = Screen(t, "tab Sites", "tap filter", "pick \"Site Type\" Workshop");
            var workshop = Store.SiteTypes.First(x => x.Name == "Workshop").Id;
            // The Workshop pick limits the list to active sites of that type, and close widens it
            // back to all active sites.
            Assert.Contains("list lvSites: " + Rows(Store.Sites.Count(x => x.IsActive && x.SiteTypeId == workshop)), screen);
            Assert.Contains("list lvSites: " + Rows(Store.Sites.Count(x => x.IsActive)), Screen(t, "tap close"));
        }
    }
}
