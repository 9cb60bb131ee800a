/*
 * Signs in through AppSession, then calls the tyre and task services resolved from
 * ViewModelLocator directly, with or without the stored token. Each result's IsSuccess and Message
 * are then checked.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.Settings;
using GarroVia.Core.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xunit;

namespace GarroVia.Tests
{
    /// <summary>
    /// The app's own rules for its calls, through the services it resolves: the token goes with each call, and a
    /// refusal becomes IsSuccess false with the server's message.
    /// </summary>
    public class ServiceTests
    {
        private static string SignIn()
        {
            // SignedIn is called only for the token it leaves in SettingsService; the terminal it
            // returns is not used.
            AppSession.SignedIn();
            return SettingsService.Instance.AuthAccessToken;
        }

        [Fact]
        public async Task TheTokenIsSentAndARefusedAddIsSuccessFalseWithTheServersMessage()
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

            // The order matters. The call without a token must add nothing, so the first call with
            // the token can succeed, and the third call with the same binding then hits the
            // duplicate-serial rule.
            var unsigned = await tyres.AddTyre(binding, "");
            var added = await tyres.AddTyre(binding, token);
            var again = await tyres.AddTyre(binding, token);

            Assert.Equal((false, "401 Unauthorized"), (unsigned.IsSuccess, unsigned.Message));
            Assert.True(added.IsSuccess);
            Assert.False(again.IsSuccess);
            Assert.Contains($"A tyre with serial {binding.Serial} already exists.", again.Message);
        }

        [Fact]
        public async Task AWrappedRefusalKeepsTheServersMessage()
        {
            var token = SignIn();

            // int.MaxValue is far above any seeded task id, so the lookup is refused. Equal rather
            // than Contains shows the server's message comes through with no added text.
            var result = await ViewModelLocator.Resolve<ITaskService>().Get(int.MaxValue, token);

            Assert.False(result.IsSuccess);
            Assert.Equal("Task not found.", result.Message);
        }
    }
}
