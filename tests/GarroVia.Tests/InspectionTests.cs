using System.Linq;
using System.Threading.Tasks;
using GarroVia.Api;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Core.ViewModels;
using GarroVia.Core.ViewModels.Base;
using GarroVia.Host;
using GarroVia.Services;
using Xunit;
using MountType = GarroVia.Core.Models.Vehicle.MountType;

namespace GarroVia.Tests
{
    /// <summary>
    /// Each job opens InspectionView with the InspectionNavigation its caller builds (TirePositionViewModel for
    /// vehicle positions, TyreViewModel for the tyre screen) and is worked on the terminal.
    /// </summary>
    public class InspectionTests
    {
        bool _saved;

        async Task<(Terminal, Core.Models.APIModels.TyreOverview)> Open(MountType type, string serial = null, int? vehicleId = null, int? positionId = null)
        {
            var terminal = AppSession.SignedIn();
            var token = SettingsService.Instance.AuthAccessToken;
            var tyre = serial == null ? null : (await ViewModelLocator.Resolve<ITyreService>().GetTyresOverview(token, search: serial)).Data.Data.Single();
            var vehicle = vehicleId == null ? null : (await ViewModelLocator.Resolve<IVehicleService>().GetVehicleAsync(vehicleId.Value, token)).Data;
            var axle = vehicle?.Axles.First(a => a.TirePositions.Any(p => p.Id == positionId));
            var stored = serial == null ? null : AppSession.Store.Tyres.Single(t => t.Serial == serial).Location;
            var nav = new InspectionNavigation { Type = type, Tyre = tyre, Vehicle = vehicle, Axle = axle, TyrePositionId = positionId, ChangesSavedCallback = () => _saved = true };
            if (vehicle == null) (nav.SiteId, nav.VehicleId) = (stored.SiteId, stored.VehicleId);
            else if (type == MountType.RemovingToSpare) nav.VehicleId = vehicle.Id;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await ViewModelLocator.Resolve<INavigationService>().NavigateToAsync<InspectionViewModel>(nav));
            terminal.Run("show");
            return (terminal, tyre);
        }

        static Loc Location(string serial) => AppSession.Store.Tyres.Single(t => t.Serial == serial).Location;

        [Fact]
        public async Task InspectAFittedTyreByHandAndGaugeWithAnObservation()
        {
            var (terminal, tyre) = await Open(MountType.Inspecting, "DUN3002", 3, 301);
            var scanner = ViewModelLocator.Resolve<IBluetoothScanner>();
            await scanner.Connect(new Device { Name = "TreadGauge 1" });
            if (!scanner.IsRunning) scanner.Run();

            var output = terminal.Run("type Inner 7.5", "type Center 7.0", "gauge T6.5", "type Pressure 6.4", "tap Add observation",
                "pick \"Observation Type\" Damage", "pick Observation Sidewall", "pick Action Replace", "show");
            Assert.Contains("entry: \"6.5\" (Outer)", output);
            Assert.Contains("(vibrate", output);
            terminal.Run("tap Save");

            Assert.True(_saved);
            var inspection = AppSession.Store.Inspections.Last();
            Assert.Equal((tyre.Id, 7.5, 7.0, 6.5, 6.4), (inspection.TyreId, inspection.TreadInner, inspection.TreadCenter, inspection.TreadOuter, inspection.Preasure));
            Assert.Contains(AppSession.Store.TyreObservations, o => o.InspectionId == inspection.Id && o.ObservationActionId == 1);
        }

        [Fact]
        public async Task MountASiteTyreOnAnEmptyPositionPickedFromTheList()
        {
            var (terminal, _) = await Open(MountType.Mounting, null, 4, 402);
            Assert.Contains("picker Size: 385/65R22.5", terminal.Run("tap {filter}"));
            terminal.Run("tap {close}", "tap {filter}");
            Assert.Contains("list lvTyres: 10 rows", terminal.Show());
            Assert.Contains($"list lvTyres: {System.Math.Min(20, AppSession.Store.Tyres.Count(t => t.IsActive))} rows", terminal.Run("scroll lvTyres", "show"));

            Assert.Contains("Tyre: DUN3005", terminal.Run("type Search DUN3005", "enter Search", "select lvTyres DUN3005", "show"));
            terminal.Run("type Hours 12", "type Minutes 30", "tap Save");

            Assert.True(_saved);
            Assert.Equal((LocationType.TyrePosition, 4, 402), (Location("DUN3005").Type, Location("DUN3005").VehicleId, Location("DUN3005").TyrePositionId));
            Assert.Equal(750, AppSession.Store.Inspections.Last().Odometer);
        }

        [Fact]
        public async Task RemoveAFittedTyreToASiteAndToSpare()
        {
            var (terminal, _) = await Open(MountType.RemovingToSite, "DUN3003", 3, 302);
            terminal.Run("select lvSites Durban", "tap Save");
            Assert.True(_saved);
            Assert.Equal((LocationType.Site, 3), (Location("DUN3003").Type, Location("DUN3003").SiteId));
            Assert.DoesNotContain(AppSession.Store.Tyres, t => t.Location.TyrePositionId == 302);

            _saved = false;
            (terminal, _) = await Open(MountType.RemovingToSpare, "BRG2002", 1, 104);
            terminal.Run("tap Save");
            Assert.True(_saved);
            Assert.Equal((LocationType.Spare, 1, null), (Location("BRG2002").Type, Location("BRG2002").VehicleId, Location("BRG2002").TyrePositionId));
        }

        [Fact]
        public async Task MoveATyreFromTheTyreScreenToASiteAndToSpare()
        {
            var (terminal, _) = await Open(MountType.MovingToSite, "MCH1008");
            Assert.DoesNotContain("Durban", terminal.Show());
            terminal.Run("select lvSites Cape", "tap Save");
            Assert.Equal((LocationType.Site, 1), (Location("MCH1008").Type, Location("MCH1008").SiteId));

            (terminal, _) = await Open(MountType.MovingToSpare, "BRG2004");
            Assert.DoesNotContain("Isuzu", terminal.Run("tap {filter}", "pick Category Haul", "tap {filter}"));
            Assert.Contains("list lvSpares: 1 row", terminal.Show());
            terminal.Run("select lvSpares CAT", "tap Save");
            Assert.Equal((LocationType.Spare, 4), (Location("BRG2004").Type, Location("BRG2004").VehicleId));
        }

        [Fact]
        public async Task SaveStaysOffUntilTheFormIsCompleteForItsMountType()
        {
            var (terminal, _) = await Open(MountType.Mounting, null, 1, 105);
            Assert.DoesNotContain("[Save]", terminal.Show());
            Assert.Contains("[Save]", terminal.Run("select lvTyres MCH1006", "show"));
            Assert.DoesNotContain("[Save]", terminal.Run("type Odometer", "show"));
            Assert.Contains("[Save]", terminal.Run("type Odometer 1000", "show"));
            Assert.DoesNotContain("[Save]", terminal.Run("tap Add observation", "show"));
            Assert.Contains("[Save]", terminal.Run("tap {close}", "show"));
            Assert.DoesNotContain("[Save]", terminal.Run("tap Add observation", "pick \"Observation Type\" Wear", "pick Observation Low", "show"));
            Assert.Contains("[Save]", terminal.Run("pick Action 1", "show"));

            (terminal, _) = await Open(MountType.RemovingToSite, "MCH1001", 1, 101);
            Assert.DoesNotContain("[Save]", terminal.Show());
            Assert.Contains("[Save]", terminal.Run("select lvSites Johannesburg", "show"));
        }
    }
}
