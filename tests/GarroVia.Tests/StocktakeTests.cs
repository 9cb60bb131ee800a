/*
 * Walks stocktakes of one seeded site through the UI: opening the site, starting, checking and
 * unchecking tyres, new and invalid stock, submitting, viewing, deleting, searching, and a
 * stocktake removed from the store. ApiStatus aliases the API's status enum so the store's records
 * can be filtered. OpenSite and StartStocktake set up the starting state. Because the store is
 * shared, OpenSite first removes any unfinished stocktake of the site, so StartStocktake finds
 * exactly one in progress.
 */
using GarroVia.Core.ViewModels;
using GarroVia.Host;
using System;
using System.Linq;
using Xunit;
using ApiStatus = GarroVia.Api.StockTakeStatus;

namespace GarroVia.Tests
{
    public class StocktakeTests
    {
        /// <summary>
        /// The id and name must describe the same seeded site; the name is what the Sites list is
        /// selected by.
        /// </summary>
        const int SiteId = 2;
        const string SiteName = "Johannesburg Depot";

        /// <summary>Signed in, on the site's page, with no stocktake of the site left open by an earlier test.</summary>
        static Terminal OpenSite()
        {
            // Completed stocktakes stay, because the site page shows the latest completed one.
            AppSession.Store.Stocktakes.RemoveAll(x => x.SiteId == SiteId && x.Status != ApiStatus.Completed);
            var terminal = AppSession.SignedIn();
            terminal.Run("tab Sites", $"select lvSites {SiteName}");
            return terminal;
        }

        /// <summary>A new stocktake of the site, open on its unchecked tab.</summary>
        static (Terminal, GarroVia.Api.Stocktake) StartStocktake()
        {
            var terminal = OpenSite();
            terminal.Run("tap Start New Stocktake", "ok", "tab UncheckedView");
            // Single throws if no stocktake, or more than one, is in progress for the site.
            return (terminal, AppSession.Store.Stocktakes.Single(x => x.SiteId == SiteId && x.Status == ApiStatus.InProgress));
        }

        static string AddNewStock(Terminal terminal, string serial)
        {
            // Fills the add-tyre form with the first option of each picker and an original tread
            // of 20, then saves. It returns the screen shown after the save.
            terminal.Run("tap Add new stock", $"type Serial {serial}", "pick Size 1", "pick Make 1", "pick Pattern 1", "type Original 20", "tap save");
            return terminal.Show();
        }

        [Fact]
        public void OpeningASiteShowsItsDetailsAndLatestStocktakeAndRefreshReloads()
        {
            var site = AppSession.Store.Sites.Single(x => x.Id == SiteId);
            // Last throws if the site has no completed stocktake, so the seeded data must include
            // one with a submitted date.
            var latest = AppSession.Store.Stocktakes.Where(x => x.SiteId == SiteId && x.Status == ApiStatus.Completed).OrderBy(x => x.SubmittedDate).Last();
            var terminal = OpenSite();

            var screen = terminal.Show();
            Assert.Contains($"== {SiteName} ==", screen);
            Assert.Contains(site.FormattedAddress, screen);
            // The date is shown in local time as dd/MM/yyyy. Carriage returns are stripped so the
            // break between label and value matches as a single newline.
            Assert.Contains($"Last Stock Report\n{latest.SubmittedDate.Value.ToLocalTime():dd/MM/yyyy}", screen.Replace("\r", ""));
            // The total shown counts only the checked lines of that latest stocktake.
            Assert.Contains($"Total tyres found\n{latest.Lines.Count(l => l.Checked)}", screen.Replace("\r", ""));
            Assert.Contains("[Start New Stocktake]", screen);

            var description = site.Description;
            // The description is changed in the store and restored in finally. Seeing the new text
            // after refresh proves that refresh fetches the site again.
            site.Description = "Moved to the east yard";
            try
            {
                terminal.Run("tap refresh");
                Assert.Contains("Moved to the east yard", terminal.Show());
            }
            finally { site.Description = description; }
        }

        [Fact]
        public void StartingAStocktakeOpensItWithTheSitesTyresUnchecked()
        {
            var (terminal, stocktake) = StartStocktake();

            var screen = terminal.Show();
            Assert.IsType<StocktakeViewModel>(terminal.CurrentPage.BindingContext);
            Assert.Contains("[Complete stocktake]", screen);
            Assert.All(AppSession.Store.TyresAt(SiteId), t => Assert.Contains(t.Serial, screen));
            // The site's tyres are listed unchecked while the stocktake has no lines, so a line is
            // created only when a tyre is checked.
            Assert.Empty(stocktake.Lines);
        }

        [Fact]
        public void CheckingATyreMovesItToCheckedAndUncheckingMovesItBack()
        {
            var (terminal, stocktake) = StartStocktake();
            var tyre = AppSession.Store.TyresAt(SiteId).First();

            // Confirming a tyre on the unchecked tab records a checked line at the right location.
            // The same steps on the checked tab delete that line rather than unmarking it.
            terminal.Run($"select lvTyres {tyre.Serial}", "ok");
            Assert.DoesNotContain(tyre.Serial, terminal.Show());
            Assert.Contains(stocktake.Lines, l => l.TyreId == tyre.Id && l.Checked && !l.IncorrectLocation);
            terminal.Run("tab CheckedView");
            Assert.Contains(tyre.Serial, terminal.Show());

            terminal.Run($"select lvTyres {tyre.Serial}", "ok");
            Assert.DoesNotContain(tyre.Serial, terminal.Show());
            Assert.Empty(stocktake.Lines);
            terminal.Run("tab UncheckedView");
            Assert.Contains(tyre.Serial, terminal.Show());
        }

        [Fact]
        public void AnUnknownSerialIsCreatedFromNotLoadedThenRemoved()
        {
            var (terminal, stocktake) = StartStocktake();
            // A random serial is unknown to the store. After saving, the stock shows on the Not
            // Loaded tab, where it is the first row.
            var serial = "NL" + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
            AddNewStock(terminal, serial);

            // Create Tyre adds a store tyre located at this site and records its new id in
            // TyresToAdd. The tyre then appears under Checked.
            terminal.Run("select lvTyres 1", "Create Tyre");
            var tyre = AppSession.Store.Tyres.Single(t => t.Serial == serial);
            Assert.Equal(SiteId, tyre.Location.SiteId);
            Assert.Equal(tyre.Id, stocktake.TyresToAdd.Single().TyreId);
            terminal.Run("tab CheckedView");
            Assert.Contains(serial, terminal.Show());

            // Remove Tyre, once confirmed, takes the entry out of TyresToAdd and off the screen.
            terminal.Run("tab NotLoadedView", "select lvTyres 1", "Remove Tyre", "ok");
            Assert.DoesNotContain(serial, terminal.Show());
            Assert.Empty(stocktake.TyresToAdd);
        }

        [Fact]
        public void InvalidStockPickedInTyreSearchShowsUnderInvalidLocation()
        {
            var (terminal, stocktake) = StartStocktake();

            terminal.Run("tap Add invalid stock");
            // Any active tyre whose location is not this site qualifies, including one with no
            // location, since the null-conditional gives null.
            var serial = AppSession.Store.Tyres.First(t => t.IsActive && t.Location?.SiteId != SiteId).Serial;
            terminal.Run($"select lvTyres {serial}", "ok", "tab InvalidLocationView");

            Assert.Contains(serial, terminal.Show());
            Assert.Contains(stocktake.Lines, l => AppSession.Store.Tyres.Single(t => t.Id == l.TyreId).Serial == serial && l.IncorrectLocation);
        }

        [Fact]
        public void NewStockAddedThroughAddTyreJoinsTheStocktakeAndReturnsToIt()
        {
            var (terminal, stocktake) = StartStocktake();
            var serial = "NS" + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();

            var screen = AddNewStock(terminal, serial);

            // After saving, the stocktake page shows Not Loaded with the new serial. Three pages
            // on the stack mean the add-tyre page was removed again.
            Assert.Contains("Not Loaded", screen);
            Assert.Contains(serial, screen);
            Assert.IsType<StocktakeViewModel>(terminal.CurrentPage.BindingContext);
            Assert.Equal(3, terminal.App.MainPage.Navigation.NavigationStack.Count);
            // The new stock is recorded by serial in TyresToAdd with this site as its place,
            // before any tyre exists for it.
            Assert.Equal(SiteId, stocktake.TyresToAdd.Single(x => x.Serial == serial).SiteId);
        }

        [Fact]
        public void ASubmittedStocktakeIsTheSitesLatestAndCanBeViewedThenDeleted()
        {
            var (terminal, stocktake) = StartStocktake();
            var tyres = AppSession.Store.TyresAt(SiteId).ToList();
            terminal.Run($"select lvTyres {tyres[0].Serial}", "ok");
            // One tyre is checked and one piece of unknown stock is added. A total of 1 after
            // completing shows that only checked lines are counted.
            AddNewStock(terminal, "NL" + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant());

            var output = terminal.Run("tap Complete stocktake", "ok");
            Assert.Contains($"== {SiteName} ==", output);
            Assert.Equal(ApiStatus.Completed, stocktake.Status);
            Assert.Contains("Total tyres found\n1", terminal.Show().Replace("\r", ""));

            // The completed stocktake opens read-only. It has no Complete button, its unchecked
            // tab lists the tyres not checked, and selecting a Not Loaded row opens no action
            // sheet.
            terminal.Run("tap View");
            var screen = terminal.Show();
            Assert.Contains("Completed", screen);
            Assert.DoesNotContain("Complete stocktake", screen);
            terminal.Run("tab UncheckedView");
            Assert.All(tyres.Skip(1), t => Assert.Contains(t.Serial, terminal.Show()));
            Assert.DoesNotContain("[sheet]", terminal.Run("tab NotLoadedView", "select lvTyres 1"));

            // Deleting after the confirmation returns to the site page and removes the record from
            // the store.
            output = terminal.Run("tap Delete stocktake", "ok");
            Assert.Contains($"== {SiteName} ==", output);
            Assert.DoesNotContain(stocktake, AppSession.Store.Stocktakes);
        }

        [Fact]
        public void SearchingTheUncheckedTabShowsOnlyTheMatchingTyre()
        {
            var (terminal, _) = StartStocktake();
            var tyres = AppSession.Store.TyresAt(SiteId).ToList();

            // Needs at least two tyres at the site. Searching one serial must leave only its row,
            // with the first tyre gone.
            var screen = terminal.Run($"type txtSearch {tyres[1].Serial}", "enter txtSearch", "show");

            Assert.Contains("list lvTyres: 1 row", screen);
            Assert.Contains(tyres[1].Serial, screen);
            Assert.DoesNotContain(tyres[0].Serial, screen);
        }

        [Fact]
        public void AStocktakeGoneFromTheServerShowsTheErrorOnRefresh()
        {
            var (terminal, stocktake) = StartStocktake();
            // The stocktake is taken out of the store behind the open page, so the refresh is
            // refused and the store's message appears in an error alert.
            AppSession.Store.Stocktakes.Remove(stocktake);

            var output = terminal.Run("tap Refresh", "ok");

            Assert.Contains("[alert] Error: Stocktake not found.", output);
        }
    }
}
