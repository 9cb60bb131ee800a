using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.RequestProvider
{
    /// <summary>
    /// Sends the services' calls through one shared HttpClient: a Bearer header when a token is
    /// given, object bodies as JSON (none for null), and HttpRequestExceptionEx carrying the
    /// response body for a non-success status. Cancellation reaches the caller unwrapped.
    /// </summary>
    public class RequestProvider : IRequestProvider
    {
        private static readonly HttpClient _client = new HttpClient();

        public Task<TResult> GetAsync<TResult>(string uri, string token = "", CancellationToken cancellationToken = default)
        {
            return SendAsync<TResult>(HttpMethod.Get, uri, null, token, null, cancellationToken);
        }

        public Task<TResult> PostAsync<TResult>(string uri, object data, string token = "", string header = "",
            CancellationToken cancellationToken = default)
        {
            return SendAsync<TResult>(HttpMethod.Post, uri, data, token, header, cancellationToken);
        }

        /// <summary>
        /// Form post to the token endpoint. Basic auth only with both id and secret; with
        /// HandleExceptions a 4xx body (an OAuth error) is read like a success.
        /// </summary>
        public async Task<TResult> PostAsync<TResult>(string uri, string data, string clientId, string clientSecret,
            bool HandleExceptions = true)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(data ?? "", Encoding.UTF8, "application/x-www-form-urlencoded")
            };
            if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(clientSecret))
            {
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{clientId}:{clientSecret}"));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            }
            return await ReadAsync<TResult>(await _client.SendAsync(request), accept4xx: HandleExceptions);
        }

        public Task<TResult> PutAsync<TResult>(string uri, object data, string token = "", string header = "")
        {
            return SendAsync<TResult>(HttpMethod.Put, uri, data, token, header, default);
        }

        public async Task DeleteAsync(string uri, string token = "")
        {
            await ReadAsync<object>(await SendRawAsync(HttpMethod.Delete, uri, null, token, null, default), parse: false);
        }

        public Task<TResult> DeleteAsync<TResult>(string uri, string token = "")
        {
            return SendAsync<TResult>(HttpMethod.Delete, uri, null, token, null, default);
        }

        private static async Task<TResult> SendAsync<TResult>(HttpMethod method, string uri, object data, string token, string header,
            CancellationToken cancellationToken)
        {
            return await ReadAsync<TResult>(await SendRawAsync(method, uri, data, token, header, cancellationToken));
        }

        private static Task<HttpResponseMessage> SendRawAsync(HttpMethod method, string uri, object data, string token, string header,
            CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(method, uri);
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (!string.IsNullOrEmpty(header))
                request.Headers.Add(header, Guid.NewGuid().ToString());
            if (data != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            return _client.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// A non-success status throws with the body as message (the status text when it is
        /// empty), except a 4xx when accept4xx is set.
        /// </summary>
        private static async Task<TResult> ReadAsync<TResult>(HttpResponseMessage response, bool parse = true, bool accept4xx = false)
        {
            var body = await response.Content.ReadAsStringAsync();
            var status = (int)response.StatusCode;
            if (!response.IsSuccessStatusCode && !(accept4xx && status >= 400 && status < 500))
            {
                var message = string.IsNullOrWhiteSpace(body) ? $"{status} {response.ReasonPhrase}" : body;
                throw new HttpRequestExceptionEx(response.StatusCode, message);
            }
            return parse ? JsonConvert.DeserializeObject<TResult>(body) : default;
        }
    }
}
