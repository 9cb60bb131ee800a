/*
 * Declares generic HTTP calls for GET, POST, PUT and DELETE. Each call returns a TResult and takes
 * an optional token, and POST and PUT also take an optional extra header.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.RequestProvider
{
    public interface IRequestProvider
    {
        Task<TResult> GetAsync<TResult>(string uri, string token = "", CancellationToken cancellationToken = default);
        Task<TResult> PostAsync<TResult>(string uri, object data, string token = "", string header = "", CancellationToken cancellationToken = default);
        /// <summary>
        /// A separate POST overload takes a string body plus a client id and secret. It also has a
        /// flag for whether exceptions are handled.
        /// </summary>
        Task<TResult> PostAsync<TResult>(string uri, string data, string clientId, string clientSecret, bool HandleExceptions = true);
        Task<TResult> PutAsync<TResult>(string uri, object data, string token = "", string header = "");
        Task DeleteAsync(string uri, string token = "");
        Task<TResult> DeleteAsync<TResult>(string uri, string token = "");
    }
}
