/*
 * Calls the token endpoint for a password-grant login, a refresh-token grant and an
 * authorization-code exchange, and builds the logout URL. The code exchange sends the PKCE
 * verifier that CreateCodeChallenge last stored in _codeVerifier, so the challenge must be created
 * on the same instance before the code is exchanged. Login and refresh return a ResponseObject and
 * turn exceptions into its message; GetTokenAsync lets exceptions reach the caller.
 */
using IdentityModel;
using GarroVia.Core.Common;
using GarroVia.Core.Helpers;
using GarroVia.Core.Models.Token;
using GarroVia.Core.Services.RequestProvider;
using PCLCrypto;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Identity
{
    public class IdentityService : IIdentityService
    {
        private readonly IRequestProvider _requestProvider;

        /// <summary>
        /// PKCE code verifier; null until CreateCodeChallenge runs, and replaced on each call to
        /// it.
        /// </summary>
        private string _codeVerifier;

        public IdentityService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<OpenIdConnectResponse>> AuthorizationRequest(string Username, string Password)
        {
            ResponseObject<OpenIdConnectResponse> responseObject = new ResponseObject<OpenIdConnectResponse>();

            // Username and password are URL-encoded because the body is form-encoded; "a&b"
            // becomes "a%26b" and cannot split into an extra pair.
            var authRequest = new
                System.Collections.Generic.Dictionary<string, string>()
            {
                { "username", WebUtility.UrlEncode(Username) },
                { "password", WebUtility.UrlEncode(Password) },
                { "grant_type", "password" },
                { "scope", "openid email phone profile offline_access roles" }
            };

            // Produces "username=...&password=...&grant_type=password&scope=..." in the order the
            // pairs were added.
            var requestBody = string.Join("&", authRequest.Select(x => $"{x.Key}={x.Value}"));

            try
            {
                // Login passes empty strings for the last two arguments, while GetTokenAsync
                // passes the client id and secret.
                var result = await _requestProvider.PostAsync<OpenIdConnectResponse>(GlobalSetting.Instance.TokenEndpoint, requestBody, "", "");
                // IsSuccess is set whenever the request returns, so a token error appears only in
                // Message and Data.error, not in IsSuccess.
                responseObject.Message = result.error;
                responseObject.Data = result;
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }

            return responseObject;
        }

        public async Task<ResponseObject<OpenIdConnectResponse>> RefreshRequest(string RefreshToken)
        {
            ResponseObject<OpenIdConnectResponse> responseObject = new ResponseObject<OpenIdConnectResponse>();

            var authRequest = new
                System.Collections.Generic.Dictionary<string, string>()
            {
                {"grant_type", "refresh_token" },
                {"refresh_token", WebUtility.UrlEncode(RefreshToken) },
                {"scope", "openid email phone profile offline_access roles" }
            };

            // Joins the pairs as key=value with "&". The refresh token is URL-encoded, as the body is sent form-encoded.
            var requestBody = string.Join("&", authRequest.Select(x => $"{x.Key}={x.Value}"));

            try
            {
                var result = await _requestProvider.PostAsync<OpenIdConnectResponse>(GlobalSetting.Instance.TokenEndpoint, requestBody, "", "");
                responseObject.Message = result.error;
                responseObject.Data = result;
                // Success requires a non-empty access token; a reply carrying only an error gives
                // IsSuccess false with that error as Message.
                responseObject.IsSuccess = !string.IsNullOrEmpty(result.access_token);
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }

            return responseObject;
        }

        public string CreateLogoutRequest(string token)
        {
            // A null or empty token yields an empty string instead of a URL.
            if (string.IsNullOrEmpty(token))
                return string.Empty;

            // Builds "endpoint?id_token_hint=<token>&post_logout_redirect_uri=<callback>"; neither
            // value is escaped here.
            return $"{GlobalSetting.Instance.LogoutEndpoint}?" +
                $"id_token_hint={token}&" +
                $"post_logout_redirect_uri={GlobalSetting.Instance.LogoutCallback}";
        }

        public async Task<UserToken> GetTokenAsync(string code)
        {
            // Only the redirect URI is URL-encoded; the code and the stored verifier are inserted
            // as they are.
            var tokenRequestBody = $"grant_type=authorization_code&code={code}&redirect_uri={WebUtility.UrlEncode(GlobalSetting.Instance.IdentityCallback)}&code_verifier={_codeVerifier}";
            return await _requestProvider.PostAsync<UserToken>(GlobalSetting.Instance.TokenEndpoint, tokenRequestBody,
                                                                        GlobalSetting.Instance.ClientId, GlobalSetting.Instance.ClientSecret, true);
        }

        private string CreateCodeChallenge()
        {
            // Stores a new random verifier, overwriting any earlier one, so only the most recent
            // challenge matches a later code exchange.
            _codeVerifier = RandomNumberGenerator.CreateUniqueId(64);

            // SHA-256 hash of the verifier's UTF-8 bytes.
            var challengeBuffer = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha256)
                .HashData(WinRTCrypto.CryptographicBuffer.CreateFromByteArray(Encoding.UTF8.GetBytes(_codeVerifier)));

            byte[] challengeBytes;
            WinRTCrypto.CryptographicBuffer.CopyToByteArray(challengeBuffer, out challengeBytes);

            // Base64url encoding of the hash is the S256 challenge the server compares against the
            // verifier sent later.
            return Base64Url.Encode(challengeBytes);
        }
    }
}
