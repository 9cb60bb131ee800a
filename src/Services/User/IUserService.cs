/*
 * Declares fetching the user's UserInfo using an auth token.
 */
using GarroVia.Core.Models.User;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.User
{
    public interface IUserService
    {
        Task<UserInfo> GetUserInfoAsync(string authToken);
    }
}
