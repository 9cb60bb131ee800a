/*
 * Tests of the vehicle pages: the drawn layout of tyre positions, the position page and its
 * actions, spares, what a user without inspect rights sees, vehicle search, a categories endpoint
 * that fails, and paging. Expected values come from the store through Occupant and LastInspection
 * instead of fixed numbers, so they follow the seeded data. Positions chooses one empty and one
 * fitted position on the Volvo, and Inspection reads the InspectionNavigation of the inspection
 * page that opens. Seeded vehicles and the changed endpoint setting are restored in finally
 * blocks.
 */
using GarroVia.Core;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.ViewModels;
using GarroVia.Host;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using Xunit;

namespace GarroVia.Tests
{
    public class VehicleTests
    {
        static Api.Store Store => AppSession.Store;
        /// <summary>
        /// Looked up by name on each use, so it reflects changes that tests make to the store.
        /// </summary>
        static Api.Vehicle Volvo => Store.Vehicles.First(v => v.Name == "Volvo FH16");

        static (Api.TirePosition Empty, Api.TirePosition Fitted) Positions()
        {
            var all = Volvo.Axles.SelectMany(a => a.Positions).ToList();
            // Empty is the first position with no occupant; Fitted is the occupied position whose
            // tyre has the most open observations, so the position page has some to show, and ties
            // keep axle order because OrderByDescending is stable.
            return (all.First(p => Store.Occupant(p.Id) == null), all.OrderByDescending(p => Store.TyreObservations.Count(o => !o.Resolved && o.TyreId == Store.Occupant(p.Id)?.Id)).First(p => Store.Occupant(p.Id) != null));
        }

        /// <summary>
        /// Throws if the current page is not an inspection page, so each call also checks which
        /// page is open.
        /// </summary>
        static InspectionNavigation Inspection(Terminal t) => Assert.IsType<InspectionViewModel>(t.CurrentPage.BindingContext).InspectionNavigation;

        [Fact]
        public void OpenAVehicleDrawsEachPositionAndTogglesToSpares()
        {
            var t = AppSession.OpenVehicle("thabo", "thabo123", "Volvo FH16");

            var screen = t.Show();
            Assert.Contains("== Volvo FH16 ==", screen);
            Assert.Contains("CA 123-456", screen);
            Assert.Contains("Long Haul", screen);
            Assert.Equal("Truck Tractor", ((VehicleViewModel)t.CurrentPage.BindingContext).VehicleCategory.Name);
            // Wheels pairs each drawn rectangle with its position.
            var wheels = t.Wheels();
            // Takes the last image drawn on the canvas, so pixels can be sampled.
            var image = SKBitmap.FromImage(((SKCanvasView)t.CurrentPage.FindByName("canvasView")).LastImage);
            Assert.Equal(Volvo.Axles.Sum(a => a.Positions.Count), wheels.Count);
            foreach (var (rect, p) in wheels)
            {
                // Every position's current location must match the store's occupant; both are null
                // for an empty position.
                Assert.Equal(Store.Occupant(p.Id)?.Location.Id, p.CurrentLocation?.Id);
                // Sampled 6 px inside the left edge at mid height; no drawn wheel may be LightGray
                // there.
                Assert.NotEqual(SKColors.LightGray, image.GetPixel((int)rect.Left + 6, (int)rect.MidY));
            }

            t.Run("tap Spares");
            screen = t.Show();
            // In spares view the toolbar offers only Layout to switch back.
            Assert.Contains("toolbar: [Layout]", screen);
            foreach (var spare in Store.Tyres.Where(x => x.Location?.Type == Api.LocationType.Spare && x.Location.VehicleId == Volvo.Id))
                Assert.Contains(spare.Serial, screen);
        }

        [Fact]
        public void TapAPositionShowsItsTyreInspectionAndOpenObservations()
        {
            var t = AppSession.OpenVehicle("thabo", "thabo123", "Volvo FH16");
            var (empty, fitted) = Positions();
            var tyre = Store.Occupant(fitted.Id);

            // TapPosition returns the screen of the position page it opens.
            var screen = t.TapPosition(fitted.Id);
            Assert.Contains($"== #{fitted.Position} ==", screen);
            Assert.Contains("toolbar: [Inspect Tyre] [Remove to Site] [Remove to Spare]", screen);
            Assert.Contains(tyre.Serial, screen);
            var i = Store.LastInspection(tyre);
            // TreadMin is the smallest of the three depths; for example inner 10, centre 8 and
            // outer 9 give 8.
            Assert.Equal(new[] { i.TreadInner, i.TreadCenter, i.TreadOuter }.Min(), ((TirePositionViewModel)t.CurrentPage.BindingContext).TreadMin);
            // Each open observation is named through its action: the observation type whose
            // Actions include ObservationActionId.
            foreach (var o in Store.TyreObservations.Where(o => !o.Resolved && o.TyreId == tyre.Id))
                Assert.Contains(Store.Observations.First(x => x.Actions.Any(a => a.Id == o.ObservationActionId)).Name, screen);

            t.Run("back");
            // An empty position offers only mounting and shows NO TYRE.
            screen = t.TapPosition(empty.Id);
            Assert.Contains("toolbar: [Mount Tyre]", screen);
            Assert.Contains("NO TYRE", screen);
        }

        [Fact]
        public void PositionActionsOpenInspectionAndASaveReopensTheVehicle()
        {
            var t = AppSession.OpenVehicle("thabo", "thabo123", "Volvo FH16");
            var (empty, fitted) = Positions();
            var tyre = Store.Occupant(fitted.Id);

            t.TapPosition(empty.Id);
            t.Run("tap Mount Tyre");
            // Mounting names the position and the vehicle but no tyre yet.
            Assert.Equal((MountType.Mounting, empty.Id, Volvo.Id, null), (Inspection(t).Type, Inspection(t).TyrePositionId, Inspection(t).Vehicle.Id, Inspection(t).Tyre));
            t.Run("back", "back");
            t.TapPosition(fitted.Id);
            t.Run("tap Inspect Tyre");
            // Inspecting carries the tyre but no position id.
            Assert.Equal((MountType.Inspecting, null, tyre.Serial), (Inspection(t).Type, Inspection(t).TyrePositionId, Inspection(t).Tyre.Serial));
            // "cancel" turns down the removal confirmation, so the position page stays open.
            var output = t.Run("back", "tap Remove to Site", "cancel");
            Assert.Contains("[alert] Remove tyre: Are you sure you want to remove this tyre?", output);
            Assert.IsType<TirePositionViewModel>(t.CurrentPage.BindingContext);
            t.Run("tap Remove to Site", "ok");
            Assert.Equal((MountType.RemovingToSite, fitted.Id, tyre.Serial), (Inspection(t).Type, Inspection(t).TyrePositionId, Inspection(t).Tyre.Serial));
            // Removing to spare keeps the vehicle's Id, since the tyre stays on it.
            t.Run("back", "tap Remove to Spare", "ok");
            Assert.Equal((MountType.RemovingToSpare, fitted.Id, Volvo.Id), (Inspection(t).Type, Inspection(t).TyrePositionId, Inspection(t).VehicleId));

            // Saved: the vehicle comes back in place of the position and inspection pages; then back to spare as it was.
            t.Run("type Inner 12", "type Center 12", "type Outer 12", "type Pressure 8", "tap Save");
            // Vehicle page on top with two pages in the stack: the position and inspection pages
            // were replaced, not kept underneath.
            Assert.IsType<VehicleViewModel>(t.CurrentPage.BindingContext);
            Assert.Equal(2, t.App.MainPage.Navigation.NavigationStack.Count);
            // The fitted position is empty in the store, and the redrawn wheel agrees.
            Assert.Null(Store.Occupant(fitted.Id));
            Assert.Null(t.Wheels().First(w => w.Value.Id == fitted.Id).Value.CurrentLocation);
            t.TapPosition(fitted.Id);
            // The same tyre is mounted back from search, returning the store to how it was for
            // other tests.
            t.Run("tap Mount Tyre", $"type Search {tyre.Serial}", "enter Search");
            Assert.Contains("1. Serial# -  | " + tyre.Serial, t.Show());
            t.Run("select lvTyres 1", "type Inner 12", "type Center 12", "type Outer 12", "type Pressure 8", "tap Save");
            Assert.Equal(tyre, Store.Occupant(fitted.Id));
            Assert.Equal(2, t.App.MainPage.Navigation.NavigationStack.Count);
        }

        [Fact]
        public void SpareActions()
        {
            // Takes the first active spare tyre anywhere and opens the vehicle it sits on.
            var spare = Store.Tyres.First(x => x.IsActive && x.Location?.Type == Api.LocationType.Spare);
            var vehicle = Api.Store.Get(Store.Vehicles, spare.Location.VehicleId);
            var t = AppSession.OpenVehicle("admin", "admin123", vehicle.Name);

            // The sheet lists the four actions; "View Tyre" opens that tyre's page.
            var output = t.Run("tap Spares", $"select lvTyres {spare.Serial}", "View Tyre");
            Assert.Contains("[sheet] Actions  1) View Tyre  2) Inspect Tyre  3) Move to Site  4) Move to Spare", output);
            Assert.Equal(spare.Serial, Assert.IsType<TyreViewModel>(t.CurrentPage.BindingContext).Tyre.Serial);
            // Each other sheet action opens an inspection of the matching type with the vehicle
            // set and no position.
            foreach (var (action, type) in new[] { ("Inspect Tyre", MountType.Inspecting), ("Move to Site", MountType.MovingToSite), ("Move to Spare", MountType.MovingToSpare) })
            {
                t.Run("back", $"select lvTyres {spare.Serial}", action);
                Assert.Equal((type, spare.Serial, vehicle.Id, null), (Inspection(t).Type, Inspection(t).Tyre.Serial, Inspection(t).VehicleId, Inspection(t).TyrePositionId));
            }
        }

        [Fact]
        public void WithoutInspectRightsNoActionIsOffered()
        {
            // Signs in as a user without inspect rights.
            var t = AppSession.OpenVehicle("sarah", "sarah123", "Volvo FH16");
            var (_, fitted) = Positions();

            var spares = t.Run("tap Spares", "show");
            Assert.Contains("== Volvo FH16 ==", spares);
            Assert.Contains("1. Serial# ", spares);
            // Selecting a spare shows no action sheet; "tap Layout" switches back to the drawn
            // layout.
            Assert.DoesNotContain("[sheet]", t.Run("select lvTyres 1", "tap Layout"));
            var screen = t.TapPosition(fitted.Id);
            Assert.Contains($"== #{fitted.Position} ==", screen);
            // The position page opens but shows no toolbar at all.
            Assert.DoesNotContain("toolbar:", screen);
        }

        [Fact]
        public void VehicleSearchFiltersSearchesPicksAndCancels()
        {
            var t = AppSession.SignedIn();
            t.Run("tab Tasks", "tap +", "tap Attach Vehicle");
            var add = (AddTaskViewModel)t.App.MainPage.Navigation.NavigationStack.Last().BindingContext;
            Assert.IsType<VehicleSearchViewModel>(t.CurrentPage.BindingContext);

            // Closing the search leaves the task without a vehicle.
            t.Run("tap close");
            Assert.Empty(t.App.MainPage.Navigation.ModalStack);
            Assert.Null(add.Vehicle);

            // The Long Haul fleet filter is applied, then the filter panel is closed.
            t.Run("tap Attach Vehicle", "tap filter", "pick Fleet Long Haul", "tap filter");
            var search = (VehicleSearchViewModel)t.CurrentPage.BindingContext;
            // The list must have finished loading and hold just these two names, compared after
            // sorting.
            Assert.True(!search.IsBusy && search.DisplayVehicles.Select(v => v.Name).OrderBy(n => n).SequenceEqual(new[] { "Scania R500", "Volvo FH16" }));
            // The lowercase query still matches "Scania R500".
            t.Run("type Search scania", "enter Search");
            Assert.True(!search.IsBusy && search.DisplayVehicles.Count == 1);
            t.Run("select lvVehicles 1");
            Assert.Empty(t.App.MainPage.Navigation.ModalStack);
            Assert.Equal("Scania R500", add.Vehicle.Name);
        }

        [Fact]
        public void VehicleListsLoadWhenTheCategoriesDoNot()
        {
            var t = AppSession.Start();
            var categories = GlobalSetting.Instance.VehicleCategoryEndpoint;
            // The categories endpoint is pointed at a local address where the request fails, and
            // restored in finally.
            GlobalSetting.Instance.VehicleCategoryEndpoint = "http://127.0.0.1:1/vehiclecategories";
            try
            {
                var output = t.Run("type \"User name\" admin", "type Password admin123", "tap Sign in");
                // Counted from the store, so the expected row count follows the seeded data.
                var active = Store.Vehicles.Count(v => v.IsActive);
                Assert.DoesNotContain("error", output);
                Assert.Contains($"list lvVehicles: {active} rows", output);
                // The vehicles list must still load and end up not busy without categories.
                Assert.False(((VehiclesViewModel)t.CurrentPage.BindingContext).IsBusy);
                // The vehicle search must also load without categories.
                output = t.Run("tab Tasks", "tap +", "tap Attach Vehicle");
                Assert.DoesNotContain("error", output);
                Assert.Contains($"list lvVehicles: {active} rows", output);
                Assert.False(((VehicleSearchViewModel)t.CurrentPage.BindingContext).IsBusy);
            }
            finally { GlobalSetting.Instance.VehicleCategoryEndpoint = categories; }
        }

        [Fact]
        public void ANextPageThatFailsLoadsOnTheNextScroll()
        {
            // Adds 31 vehicles (Ids 9201 to 9231), more than the 30 rows of the first page.
            var more = Enumerable.Range(1, 31).Select(i => new Api.Vehicle { Id = 9200 + i, Name = $"Paged {i:00}", Registration = $"PG {i:00}" }).ToList();
            Store.Vehicles.AddRange(more);
            try
            {
                var t = AppSession.SignedIn();
                var active = Store.Vehicles.Count(v => v.IsActive);
                // The same failure-then-retry check is run on the Vehicles tab and on the vehicle
                // search.
                void FailedThenLoaded()
                {
                    Assert.Contains("list lvVehicles: 30 rows", t.Show());
                    // The offline scroll fails, and the following online scroll must load the
                    // remaining rows.
                    t.Offline("scroll lvVehicles");
                    Assert.Contains($"list lvVehicles: {active} rows", t.Run("scroll lvVehicles", "show"));
                }
                FailedThenLoaded();
                t.Run("tab Tasks", "tap +", "tap Attach Vehicle");
                Assert.IsType<VehicleSearchViewModel>(t.CurrentPage.BindingContext);
                FailedThenLoaded();
            }
            finally { Store.Vehicles.RemoveAll(more.Contains); }
        }
    }
}
