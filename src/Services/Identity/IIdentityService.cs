/*
 * Declares OpenID Connect token handling: sign in with a username and password, and renew with a
 * refresh token. It also builds a logout request string and exchanges a code for a UserToken.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.Token;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Identity
{
    public interface IIdentityService
    {
        
        Task<ResponseObject<OpenIdConnectResponse>> AuthorizationRequest(string Username, string Password);

        Task<ResponseObject<OpenIdConnectResponse>> RefreshRequest(string RefreshToken);

        string CreateLogoutRequest(string token);

        Task<UserToken> GetTokenAsync(string code);
    }
}
