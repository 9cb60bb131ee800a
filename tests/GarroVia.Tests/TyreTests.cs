/*
 * Covers the tyre pages: showing a tyre and its open observations, resolving an observation or
 * turning it into a task, adding, editing and scrapping tyres, tyre search, and paging. Data is
 * set up straight in AppSession.Store: Observe adds an open observation and Tyre builds a tyre
 * with one life and no location. Tests undo what they seed by marking observations resolved or by
 * removing rows in finally blocks, so other tests do not see them. Some tests clear a service
 * cache or change the default thread culture to drive a fetch or a parse path, and restore the
 * culture afterwards.
 */
using GarroVia.Core.Services.APIServices;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Host;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using ApiTyre = GarroVia.Api.Tyre;

namespace GarroVia.Tests
{
    public class TyreTests
    {
        /// <summary>A new open observation (Irregular wear, Monitor) on the tyre, so no other test's work shows on it.</summary>
        static GarroVia.Api.TyreObservation Observe(int tyreId)
        {
            // The Id comes from the store's NextId so it does not clash with seeded rows; Resolved
            // is left at its default of false, so the observation is open.
            var o = new GarroVia.Api.TyreObservation { Id = AppSession.Store.NextId(), TyreId = tyreId, ObservationActionId = 4 };
            AppSession.Store.TyreObservations.Add(o);
            return o;
        }

        /// <summary>A tyre of the given serial in the store, with no location.</summary>
        static ApiTyre Tyre(string serial) => new ApiTyre
        {
            Id = AppSession.Store.NextId(), Serial = serial, SizeId = 1, Lives = { new GarroVia.Api.Life { Id = AppSession.Store.NextId(), PatternId = 1 } },
            Location = new GarroVia.Api.TyreLocation { Type = GarroVia.Api.LocationType.None }
        };

        [Fact]
        public void ATyreShowsItsDetailsAndObservationsAndOpensItsVehicle()
        {
            // Added before the page opens so that the page loads it.
            var o = Observe(2);
            var t = AppSession.OpenTyre("MCH1002");
            // Resolved once the page has loaded, so it still shows here but is gone for later
            // tests.
            o.Resolved = true;

            // The newest inspection by date gives the expected centre depth, formatted with "0.#"
            // like the page, so 12.0 prints "12" and 12.5 prints "12.5".
            var last = AppSession.Store.Inspections.Where(i => i.TyreId == 2).OrderBy(i => i.Date).Last();
            var screen = t.Show();
            foreach (var text in new[] { "Michelin", "X Multi Z", "315/80R22.5", "TyrePosition", $"{last.TreadCenter:0.#} mm", "18 mm", "Irregular wear" })
                Assert.Contains(text, screen);
            t.Run("tap Vehicle");
            Assert.Contains("== Volvo FH16 ==", t.Show());
        }

        [Fact]
        public void AnObservationIsResolvedOrGivesATaskWithTheTyreAndObservation()
        {
            // Two open observations: one will be resolved and the other turned into a task.
            var observations = new[] { Observe(2), Observe(2) };
            var t = AppSession.OpenTyre("MCH1002");

            // Assert.Single shows that "Mark as resolved" closed exactly one of the two.
            t.Run("tap more", "Mark as resolved");
            var open = Assert.Single(observations, o => !o.Resolved);
            // The new-task form opens with the tyre already attached, so its serial is on screen.
            t.Run("tap more", "Create new task");
            Assert.Contains("MCH1002", t.Show());
            // The assignee is picked by part of the name.
            t.Run("type Title Test task", "pick \"Assigned To\" Thabo", "tap save");
            // Closes the remaining observation so it does not appear for other tests.
            open.Resolved = true;

            var task = AppSession.Store.Tasks.Single(x => x.Title == "Test task");
            // The task must link to tyre 2 and to the observation that was still open.
            Assert.Equal((2, open.Id), (task.TyreId, task.TyreObservationId));
        }

        [Fact]
        public void AddingATyreStoresItAndOpensIt()
        {
            var t = AppSession.SignedIn();
            t.Run("tab Tyres", "tap +", "type Serial TEST-ADD", "pick Size 315", "pick Make Michelin", "pick Pattern X Multi D",
                "type \"Original Tread Depth\" 8.5", "pick \"Site Type\" Depot");

            var screen = t.Show();
            // Once the make is picked, the pattern picker offers only these two patterns.
            Assert.Contains("[X Multi D | X Multi Z]", screen);
            // Picking a site type fills the Site choices but selects none, and without a site the
            // save item stays hidden.
            Assert.Contains("picker Site: (none)  [Bellville Yard | Cape Town Depot | Johannesburg Depot]", screen);
            Assert.DoesNotContain("{save}", screen);
            // R is the purchase cost field; "abc" can't be parsed, so the save raises an alert
            // that "ok" dismisses.
            t.Run("pick Site Cape Town Depot", "type R abc");
            Assert.Contains("[alert] Invalid Purchase Cost: Invalid purchase cost value", t.Run("tap save", "ok"));
            // "1234.50" is stored as 1234.5.
            t.Run("type R 1234.50", "tap save");

            Assert.Contains("== TEST-ADD ==", t.Show());
            var tyre = AppSession.Store.Tyres.Single(x => x.Serial == "TEST-ADD");
            // The first life carries depth and cost, and SiteId 1 is how the picked depot is
            // stored.
            Assert.Equal((8.5, 1234.5, 1), (tyre.Lives[0].OriginalTreadDepth, tyre.Lives[0].PurchaseCost, tyre.Location.SiteId));
        }

        [Fact]
        public void AddTyreOffersSaveOnlyForACompleteFormWithAReadableDepth()
        {
            var t = AppSession.SignedIn();
            // Pattern and site are picked by index; only the depth is missing, so save must stay
            // hidden.
            t.Run("tab Tyres", "tap +", "type Serial TEST-CHK", "pick Size 315", "pick Make Dunlop", "pick Pattern 1", "pick \"Site Type\" Workshop", "pick Site 1");
            Assert.DoesNotContain("{save}", t.Show());

            // "show" adds the screen to the returned output, so the save item can be checked right
            // after typing.
            Assert.Contains("{save}", t.Run("type \"Original Tread Depth\" 8.5", "show"));
            // An unreadable depth hides save again, so the check runs on each edit and not just
            // once.
            Assert.DoesNotContain("{save}", t.Run("type \"Original Tread Depth\" abc", "show"));
        }

        [Fact]
        public void EditingATyresSerialAndSizeShowsTheChange()
        {
            // The tyre with serial MCH1004 is stored with Id 6, which is used below.
            var t = AppSession.OpenTyre("MCH1004");

            // The final "edit" submits the form with the new serial and size.
            t.Run("tap Edit", "type Serial MCH1004E", "pick Size 215", "tap edit");

            Assert.Contains("215/75R17.5", t.Show());
            Assert.Contains("== MCH1004E ==", t.Show());
            // Follows the stored SizeId to its size row, so the store changed as well as the
            // screen.
            Assert.Equal("215/75R17.5", AppSession.Store.Sizes.Single(s => s.Id == AppSession.Store.Tyres.Single(x => x.Id == 6).SizeId).Name);
        }

        [Fact]
        public void ScrappingWithHistoryReopensTheTyreInactiveAndDeletingWithoutGoesToMain()
        {
            // A three-byte file is enough to check how the scrap photo is stored.
            var photo = Path.Combine(AppSession.Folder, "scrap.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            var t = AppSession.OpenTyre("BRG2005");

            // The failure is picked by index and "tap delete" carries out the scrap.
            t.Run("tap Scrap", "pick \"Failure Type\" Casing", "pick Failure 1", "toggle Buffed", "toggle Rejected", "type Comments cut beyond repair", "tap camera", photo, "tap delete");

            Assert.Contains("Scrapped", t.Show());
            var tyre = AppSession.Store.Tyres.Single(x => x.Serial == "BRG2005");
            // ScrapImage holds the photo as base64: the bytes 1, 2, 3 encode to "AQID".
            Assert.Equal((false, true, true, "cut beyond repair", "AQID"), (tyre.IsActive, tyre.Buffed, tyre.Rejected, tyre.Comments, tyre.ScrapImage));
            Assert.NotNull(tyre.FailureId);

            // With Maintain History toggled, the scrap removes the tyre row and the app leaves for
            // the main tabs.
            t = AppSession.OpenTyre("MCH1007");
            t.Run("tap Scrap", "toggle \"Maintain History\"", "tap delete");
            Assert.IsType<MainViewModel>(t.CurrentPage.Parent.BindingContext);
            Assert.DoesNotContain(AppSession.Store.Tyres, x => x.Serial == "MCH1007");
        }

        [Fact]
        public void TyreSearchCancelsSearchesFiltersAndHandsThePickToTheTask()
        {
            var t = AppSession.SignedIn();
            t.Run("tab Tasks", "tap +", "tap Attach Tyre");
            // The add form sits on the navigation stack under the modal search, so its Tyre can be
            // read after the modal closes.
            var add = (AddTaskViewModel)t.App.MainPage.Navigation.NavigationStack.Last().BindingContext;
            Assert.IsType<TyreSearchViewModel>(t.CurrentPage.BindingContext);
            // Closing the search must cancel it, leaving the task with no tyre.
            t.Run("tap close");
            Assert.Empty(t.App.MainPage.Navigation.ModalStack);
            Assert.Null(add.Tyre);

            t.Run("tap Attach Tyre", "type Search DUN", "enter Search");
            var screen = t.Show();
            Assert.Contains("DUN3001", screen);
            Assert.DoesNotContain("BRG2006", screen);
            // Typing Search with no text clears the earlier query before the casing filter is
            // applied.
            t.Run("type Search", "enter Search", "tap filter", "pick Casing Bridgestone", "tap filter");
            screen = t.Show();
            Assert.Contains("BRG2006", screen);
            Assert.DoesNotContain("DUN3001", screen);
            // Picking a row closes the modal and passes the tyre to the waiting add form.
            t.Run("select lvTyres BRG2006");

            Assert.Empty(t.App.MainPage.Navigation.ModalStack);
            Assert.Equal("BRG2006", add.Tyre?.Serial);
        }

        [Fact]
        public void ASearchWithAnAmpersandAndAPlusFindsTheTyreOfThatSerial()
        {
            // '&' and '+' are special in URL query strings, so the serial matches only if the
            // search text reaches the server escaped.
            var tyre = Tyre("TEST R&D+1");
            AppSession.Store.Tyres.Add(tyre);
            // The seeded tyre is removed in finally even if an assert fails.
            try
            {
                var t = AppSession.SignedIn();
                t.Run("tab Tyres", "type Search R&D+1", "enter Search");
                var screen = t.Show();
                Assert.Contains("list lvTyres: 1 row", screen);
                Assert.Contains("TEST R&D+1", screen);
            }
            finally { AppSession.Store.Tyres.Remove(tyre); }
        }

        [Fact]
        public void AddingATyreWithDotDecimalsStoresTheDepthAndCostAsTyped()
        {
            var t = AppSession.SignedIn();
            // The default culture applies to threads that have none set; it is switched to en-US,
            // where '.' is the decimal separator, and restored in finally.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("en-US");
            try
            {
                t.Run("tab Tyres", "tap +", "type Serial TEST-DOT", "pick Size 315", "pick Make Michelin", "pick Pattern X Multi D",
                    "type \"Original Tread Depth\" 8.5", "pick \"Site Type\" Depot", "pick Site Cape Town Depot", "type R 1234.50", "tap save");
            }
            finally { CultureInfo.DefaultThreadCurrentCulture = culture; }

            var life = AppSession.Store.Tyres.Single(x => x.Serial == "TEST-DOT").Lives[0];
            // The depth and cost must parse as typed, 8.5 and 1234.5.
            Assert.Equal((8.5, 1234.5), (life.OriginalTreadDepth, life.PurchaseCost));
        }

        [Fact]
        public void EditAndAddTyreStayUsableWhenTheirListsFailToLoad()
        {
            var t = AppSession.OpenTyre("DUN3002");
            ((SizeService)ViewModelLocator.Resolve<ISizeService>()).SizesCache = null;
            // With the sizes cache cleared, Edit has to fetch sizes, and running it offline makes
            // that fetch fail; the page must still end up not busy.
            t.Offline("tap Edit");
            Assert.False(Assert.IsType<EditTyreViewModel>(t.CurrentPage.BindingContext).IsBusy);

            // Removes any unfinished stocktake at site 2 before a new one is started there.
            AppSession.Store.Stocktakes.RemoveAll(x => x.SiteId == 2 && x.Status != GarroVia.Api.StockTakeStatus.Completed);
            t = AppSession.SignedIn();
            t.Run("tab Sites", "select lvSites Johannesburg Depot", "tap Start New Stocktake", "ok", "tab UncheckedView");
            ((PatternService)ViewModelLocator.Resolve<IPatternService>()).PatternsCache = null;
            string output = null;
            // Add new stock runs offline with the patterns cache cleared; the finally removes the
            // stocktake this test started, even if the step throws.
            try { output = t.Offline("tap Add new stock", "pick Make Michelin"); }
            finally { AppSession.Store.Stocktakes.RemoveAll(x => x.SiteId == 2 && x.Status == GarroVia.Api.StockTakeStatus.InProgress); }

            Assert.DoesNotContain("error", output);
            Assert.False(Assert.IsType<AddTyreViewModel>(t.CurrentPage.BindingContext).IsBusy);
            // The failed pattern load leaves an empty picker instead of an error.
            Assert.Contains("picker Pattern: (none)  []", t.Show());
        }

        [Fact]
        public void TyreListsPageOnceForTwoScrollsAndAfterAFailedFirstLoad()
        {
            // 31 tyres with no location, serials T6BULK01 to T6BULK31, so the list has more than
            // one 30-row page.
            var bulk = Enumerable.Range(1, 31).Select(i => Tyre($"T6BULK{i:00}")).ToList();
            AppSession.Store.Tyres.AddRange(bulk);
            try
            {
                var t = AppSession.SignedIn();
                // The first load of the list fails offline; LoadNext called after it, on the UI
                // thread through OnUi, must not report an error.
                t.Offline("tab Tyres");
                var tires = (TiresViewModel)t.CurrentPage.BindingContext;
                Assert.DoesNotContain("error", t.OnUi(() => tires.LoadNext()));

                t.Run("tab Tasks", "tap +", "tap Attach Tyre");
                var search = (TyreSearchViewModel)t.CurrentPage.BindingContext;
                Assert.Contains("list lvTyres: 30 rows", t.Show());
                // Two LoadNext calls are started back to back without waiting; only one more page
                // may be fetched, so the expected count is 60, or every active tyre if there are
                // fewer.
                t.OnUi(() => { _ = search.LoadNext(); _ = search.LoadNext(); });
                Assert.Contains($"list lvTyres: {Math.Min(60, AppSession.Store.Tyres.Count(x => x.IsActive))} rows", t.Show());
            }
            finally { AppSession.Store.Tyres.RemoveAll(bulk.Contains); }
        }
    }
}
