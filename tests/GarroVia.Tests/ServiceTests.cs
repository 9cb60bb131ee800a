using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.Services.Vehicles;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GarroVia.Tests
{
    /// <summary>
    /// The rules the app's services and the backend stand-in share, through the services the app resolves.
    /// </summary>
    public class ServiceTests
    {
        private static string SignIn()
        {
            AppSession.SignedIn();
            return SettingsService.Instance.AuthAccessToken;
        }

        [Fact]
        public async Task PagingTotalsAndPageCountAreTrueToTheStore()
        {
            var token = SignIn();
            var tyres = ViewModelLocator.Resolve<ITyreService>();

            var all = await tyres.GetTyresOverview(token);
            var page = await tyres.GetTyresOverview(token, page: 2, pageSize: 5);

            Assert.True(page.IsSuccess);
            Assert.Equal(all.Data.Total, page.Data.Total);
            Assert.Equal((int)Math.Ceiling(all.Data.Total / 5.0), page.Data.PageCount);
            Assert.Equal(all.Data.Data.Skip(5).Take(5).Select(t => t.Id), page.Data.Data.Select(t => t.Id));
        }

        [Fact]
        public async Task VehicleOverviewFiltersBySearchTextAndFleet()
        {
            var token = SignIn();
            var fleetId = AppSession.Store.Vehicles.First(v => v.Registration.StartsWith("CA")).FleetId;

            var result = await ViewModelLocator.Resolve<IVehicleService>().GetVehiclesOverviewAsync(token, search: "CA", fleetId: fleetId);

            var expected = AppSession.Store.Vehicles.Where(v => v.FleetId == fleetId && v.Registration.Contains("CA")).Select(v => v.Id);
            Assert.Equal(expected.OrderBy(i => i), result.Data.Data.Select(v => v.Id).OrderBy(i => i));
            Assert.NotEmpty(result.Data.Data);
        }

        [Fact]
        public async Task AnAddedTyreReadsBackAndAServerRefusalBecomesIsSuccessFalseWithItsMessage()
        {
            var token = SignIn();
            var tyres = ViewModelLocator.Resolve<ITyreService>();
            var binding = new TyreAddBinding
            {
                Serial = "SVC" + Guid.NewGuid().ToString("N").Substring(0, 6),
                SizeId = AppSession.Store.Sizes[0].Id,
                PatternId = AppSession.Store.Patterns[0].Id,
                SiteId = AppSession.Store.Sites[0].Id,
                OriginalTreadDepth = 16,
                Start = DateTime.UtcNow
            };

            var added = await tyres.AddTyre(binding, token);
            var read = await tyres.GetTyre(added.Data.Id, token);
            var again = await tyres.AddTyre(binding, token);

            Assert.True(read.IsSuccess);
            Assert.Equal(binding.Serial, read.Data.Serial);
            Assert.False(again.IsSuccess);
            Assert.Contains($"A tyre with serial {binding.Serial} already exists.", again.Message);
        }

        [Fact]
        public async Task AWrappedRefusalKeepsTheServersMessage()
        {
            var token = SignIn();

            var result = await ViewModelLocator.Resolve<ITaskService>().Get(int.MaxValue, token);

            Assert.False(result.IsSuccess);
            Assert.Equal("Task not found.", result.Message);
        }
    }
}
