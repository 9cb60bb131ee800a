using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GarroVia.Api;
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Host;
using GarroVia.Services;
using Xunit;

namespace GarroVia.Tests
{
    /// <summary>
    /// Each job starts where the program joins InspectionView: a tyre position of the vehicle screen (Inspect,
    /// Mount, Remove to Site/Spare) or the tyre screen (Move to Site/Spare), and is worked on the terminal.
    /// </summary>
    public class InspectionTests
    {
        /// <summary>A tap on a tyre position of the vehicle's diagram.</summary>
        static Terminal Position(string vehicle, int positionId, string user = "admin", string password = "admin123")
        {
            // Signs in afresh and opens the vehicle, then taps the middle of the position's cell
            // where the diagram last painted it, so the test goes on from that position's screen.
            var terminal = AppSession.OpenVehicle(user, password, vehicle);
            terminal.TapPosition(positionId);
            return terminal;
        }

        /// <summary>
        /// Single fails the test if the serial is absent from the store or appears more than once.
        /// </summary>
        static Tyre Tyre(string serial) => AppSession.Store.Tyres.Single(t => t.Serial == serial);

        static TyreLocation Location(string serial) => Tyre(serial).Location;

        [Fact]
        public async Task InspectAFittedTyreByHandAndGaugeWithAnObservation()
        {
            // Resolved from the app's ViewModelLocator, so the gauge connected here feeds the open
            // inspection, as the read-only Outer entry asserted below shows.
            var scanner = ViewModelLocator.Resolve<IBluetoothScanner>();
            var terminal = Position("Isuzu", 301);
            await scanner.Connect(new Device { Name = "TreadGauge 1" });
            if (!scanner.IsRunning) scanner.Run();

            // As the saved record checked below shows, the three T readings end as inner 7.5,
            // center 7.0 and outer 6.5, and the P reading becomes the pressure 6.4.
            var output = terminal.Run("tap Inspect", "type Inner 7.5", "gauge T7.5", "gauge T7.0", "gauge T6.5", "gauge P6.4", "tap Add observation",
                "pick \"Observation Type\" Damage", "pick Observation Sidewall", "pick Action Replace", "show");
            // Disconnected before any assert, so a failing assert cannot leave a gauge connected
            // for the tests that follow.
            scanner.Disconnect();
            Assert.Contains("(read-only: it takes no typing)", output);
            Assert.Contains("entry: \"6.5\" (Outer) (read-only)", output);
            Assert.Contains("(vibrate", output);
            output = terminal.Run("tap Save", "show");

            var inspection = AppSession.Store.Inspections.Last();
            Assert.Equal((Tyre("DUN3002").Id, 7.5, 7.0, 6.5, 6.4), (inspection.TyreId, inspection.TreadInner, inspection.TreadCenter, inspection.TreadOuter, inspection.Preasure));
            Assert.Contains(AppSession.Store.TyreObservations, o => o.InspectionId == inspection.Id && o.ObservationActionId == 1);
            Assert.Contains("== Isuzu NPR 400 ==", output);
            Assert.Contains("Sidewall cut", terminal.TapPosition(301));
        }

        [Fact]
        public void AReadingTypedInPsiIsShownInEachUsersUnit()
        {
            // Pressure setting 1 makes thabo see psi, as the expected screen text shows; the store
            // is shared, so finally puts 0 back for later tests.
            var thabo = AppSession.Store.Users.Single(u => u.UserName == "thabo");
            thabo.Settings["Pressure"] = 1;
            try
            {
                var terminal = Position("Volvo", 103, "thabo", "thabo123");
                // Worked: 120 psi is about 8.27 bar, and 8.27 against the position's 8 bar is
                // 103%.
                Assert.Contains("103%", terminal.Run("tap Inspect", "type Pressure 120", "show"));
                terminal.Run("tap Save");
                var screen = terminal.TapPosition(103);
                Assert.Contains("120 Psi", screen);
                // The same 8 bar in thabo's unit: 8 × 14.5038 gives 116,03, with a comma as the
                // decimal mark.
                Assert.Contains("116,03 Psi", screen);
            }
            finally
            {
                thabo.Settings["Pressure"] = 0;
            }
            var admin = Position("Volvo", 103).Show();
            Assert.Contains("8,27 bar", admin);
            Assert.Contains("8 bar", admin);
        }

        [Fact]
        public void APressureTypedWithADotOnADotCultureGivesItsPercentage()
        {
            var terminal = Position("Volvo", 103);
            // DefaultThreadCurrentCulture is the process-wide default for threads that set none,
            // so finally restores it for the other tests.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("en-US");
            try
            {
                // Under a dot culture 8.5 parses as eight and a half, and 8.5 against 8 bar is
                // 106%.
                Assert.Contains("106%", terminal.Run("tap Inspect", "type Pressure 8.5", "show"));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void MountASiteTyreOnAnEmptyPositionPickedFromTheList()
        {
            var terminal = Position("CAT", 402);
            Assert.Contains("picker Size: 385/65R22.5", terminal.Run("tap Mount", "tap {filter}"));
            terminal.Run("tap {close}", "tap {filter}");
            // The tyre list fills ten rows at a time; one scroll loads the next ten, giving 20
            // rows, or every active tyre if there are fewer.
            Assert.Contains("list lvTyres: 10 rows", terminal.Show());
            Assert.Contains($"list lvTyres: {System.Math.Min(20, AppSession.Store.Tyres.Count(t => t.IsActive))} rows", terminal.Run("scroll lvTyres", "show"));

            Assert.Contains("Tyre: DUN3005", terminal.Run("type Search DUN3005", "enter Search", "select lvTyres DUN3005", "show"));
            // Hours and minutes are stored as minutes: 12 × 60 + 30 = 750, the odometer checked
            // below.
            Assert.Contains("== CAT 777G ==", terminal.Run("type Hours 12", "type Minutes 30", "tap Save"));

            Assert.Equal((LocationType.TyrePosition, 4, 402), (Location("DUN3005").Type, Location("DUN3005").VehicleId, Location("DUN3005").TyrePositionId));
            Assert.Equal(750, AppSession.Store.Inspections.Last().Odometer);
        }

        [Fact]
        public void RemoveAFittedTyreToASiteAndToSpare()
        {
            var terminal = Position("Isuzu", 302);
            // ok answers the dialog that Remove to Site raises; Durban is the store's site 3.
            Assert.Contains("== Isuzu NPR 400 ==", terminal.Run("tap Remove to Site", "ok", "select lvSites Durban", "tap Save"));
            Assert.Equal((LocationType.Site, 3), (Location("DUN3003").Type, Location("DUN3003").SiteId));
            Assert.DoesNotContain(AppSession.Store.Tyres, t => t.Location.TyrePositionId == 302);

            terminal = Position("Volvo", 104);
            terminal.Run("tap Remove to Spare", "ok", "tap Save");
            // A tyre moved to spare keeps its vehicle, here 1, but has no position.
            Assert.Equal((LocationType.Spare, 1, null), (Location("BRG2002").Type, Location("BRG2002").VehicleId, Location("BRG2002").TyrePositionId));
        }

        [Fact]
        public void OnlyTheLastOfTwoQuickSiteTypeFiltersFillsTheList()
        {
            var terminal = Position("Volvo", 101);
            terminal.Run("tap Remove to Site", "ok");
            var vm = (InspectionViewModel)terminal.CurrentPage.BindingContext;
            // Both setters run in one action on the UI thread, so the second filter starts before
            // the first has filled the list; only Workshop's single row, Durban, may remain.
            terminal.OnUi(() =>
            {
                vm.SelectedSiteType = vm.SiteTypes.Single(t => t.Name == "Depot");
                vm.SelectedSiteType = vm.SiteTypes.Single(t => t.Name == "Workshop");
            });
            var output = terminal.Show();
            Assert.Contains("list lvSites: 1 row", output);
            Assert.Contains("Durban", output);
        }

        [Fact]
        public void MoveATyreFromTheTyreScreenToASiteAndToSpare()
        {
            var terminal = AppSession.OpenTyre("MCH1008");
            var output = terminal.Run("tap Move to Site");
            Assert.DoesNotContain("Durban", output);
            terminal.Run("select lvSites Cape", "tap Save");
            Assert.Equal((LocationType.Site, 1), (Location("MCH1008").Type, Location("MCH1008").SiteId));

            terminal = AppSession.OpenTyre("BRG2004");
            // Filtering spare vehicles by category Haul leaves one row, the CAT, and no Isuzu.
            Assert.DoesNotContain("Isuzu", terminal.Run("tap Move to Spare", "tap {filter}", "pick Category Haul", "tap {filter}"));
            Assert.Contains("list lvSpares: 1 row", terminal.Show());
            Assert.Contains("Spare", terminal.Run("select lvSpares CAT", "tap Save", "show"));
            Assert.Equal((LocationType.Spare, 4), (Location("BRG2004").Type, Location("BRG2004").VehicleId));
        }

        [Fact]
        public void SaveStaysOffUntilTheFormIsCompleteForItsMountType()
        {
            // [Save] shows only while the mount form is complete: a tyre picked, an odometer
            // filled in, and any open observation given an action.
            var terminal = Position("Volvo", 105);
            Assert.DoesNotContain("[Save]", terminal.Run("tap Mount", "show"));
            Assert.Contains("[Save]", terminal.Run("select lvTyres MCH1006", "show"));
            Assert.DoesNotContain("[Save]", terminal.Run("type Odometer", "show"));
            Assert.Contains("[Save]", terminal.Run("type Odometer 1000", "show"));
            // An added observation with nothing chosen keeps Save off until it is closed or given
            // an action.
            Assert.DoesNotContain("[Save]", terminal.Run("tap Add observation", "show"));
            Assert.Contains("[Save]", terminal.Run("tap {close}", "show"));
            Assert.DoesNotContain("[Save]", terminal.Run("tap Add observation", "pick \"Observation Type\" Wear", "pick Observation Low", "show"));
            Assert.Contains("[Save]", terminal.Run("pick Action 1", "show"));

            terminal = Position("Volvo", 101);
            Assert.DoesNotContain("[Save]", terminal.Run("tap Remove to Site", "ok", "show"));
            Assert.Contains("[Save]", terminal.Run("select lvSites Johannesburg", "show"));
        }
    }
}
