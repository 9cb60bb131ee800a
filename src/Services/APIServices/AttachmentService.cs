/*
 * Builds download URLs for, uploads and deletes files stored under an attachment location
 * identified by a Guid, all against the attachments endpoint from the global settings. Uploading
 * sends a multipart form through an HttpClient created for that call with a bearer token, while
 * deletion goes through the injected request provider. Both operations turn any exception into a
 * ResponseObject whose Message holds the exception text, so callers inspect the returned object
 * instead of catching.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class AttachmentService : IAttachmentService
    {
        private readonly IRequestProvider _requestProvider;

        public AttachmentService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        /// <summary>
        /// Builds the download URL for a stored file. The file name is URL-encoded, so a name
        /// with '&', '#' or '+' reaches the server as it is.
        /// </summary>
        public string GetFileUrl(Guid locationId, string fileName)
        {
            return $"{GlobalSetting.Instance.AttachmentsEndpoint}/file?locationId={locationId}&fileName={Uri.EscapeDataString(fileName)}";
        }

        /// <summary>
        /// Uploads a file to the attachment location <paramref name="locationId"/>.
        /// </summary>
        /// <param name="content">Content of the file</param>
        /// <param name="filename">Name of the file.</param>
        /// <param name="locationId">Guid of the parent.</param>
        /// <param name="token">API Access token.</param>
        public async Task<ResponseObject<string>> UploadFile(byte[] content, string filename, Guid locationId, string token)
        {
            // Kept as the return value only when something throws; on success it is replaced by
            // the server's deserialized reply.
            ResponseObject<string> result = new ResponseObject<string>();

            try
            {
                using HttpClient client = new HttpClient();

                // The token is sent as a bearer credential, so an empty token still produces the
                // header "Bearer ".
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

                using MultipartFormDataContent data = new MultipartFormDataContent();

                ByteArrayContent byteContent = new ByteArrayContent(content);

                byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");

                // The bytes go in the form field named "file", with the given name as the part's
                // file name.
                data.Add(byteContent, "file", filename);

                string url = $"{GlobalSetting.Instance.AttachmentsEndpoint}/file?locationId={locationId}";

                using var response = await client.PostAsync(url, data);

                // A non-success status throws here, so the catch returns the HTTP error text
                // instead of the body.
                response.EnsureSuccessStatusCode();

                string responseString = await response.Content.ReadAsStringAsync();

                result = JsonConvert.DeserializeObject<ResponseObject<string>>(responseString);
            }
            catch (System.Exception ex)
            {
                result.Message = ex.Message;
            }

            return result;
        }

        public async Task<ResponseObject<string>> Delete(Guid locationId, string fileName, string token)
        {
            try
            {
                // The file name is escaped as in GetFileUrl. Any failure, including a non-success
                // status the provider throws for, comes back as a response carrying only the
                // message.
                return await _requestProvider.DeleteAsync<ResponseObject<string>>($"{GlobalSetting.Instance.AttachmentsEndpoint}/file?locationId={locationId}&fileName={Uri.EscapeDataString(fileName)}", token);
            }
            catch (Exception ex)
            {
                return new ResponseObject<string>() { Message = ex.Message };
            }
        }
    }
}
