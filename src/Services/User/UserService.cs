/*
 * Fetches the user's profile from the user-info endpoint with the given token; unlike the other
 * services, any exception reaches the caller.
 */
using System.Threading.Tasks;
using GarroVia.Core.Models.User;
using GarroVia.Core.Services.RequestProvider;
using System;

namespace GarroVia.Core.Services.User
{
    public class UserService : IUserService
    {
        private readonly IRequestProvider _requestProvider;

        public UserService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<UserInfo> GetUserInfoAsync(string authToken)
        {
            var uriBuilder = new UriBuilder(GlobalSetting.Instance.UserInfoEndpoint);

            return await _requestProvider.GetAsync<UserInfo>(uriBuilder.ToString(), authToken);
        }
    }
}
