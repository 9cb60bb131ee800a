/*
 * Posts a contact form to the contact endpoint and returns the server's ResponseObject unchanged;
 * an exception becomes a fresh response that carries only the exception text.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class ContactService : IContactService
    {
        private readonly IRequestProvider _requestProvider;

        public ContactService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<bool>> SendContactRequest(ContactFormModel formModel)
        {
            var response = new ResponseObject<bool>();

            try
            {
                // No token argument is passed. The reply is deserialized straight into
                // ResponseObject<bool>, so success and message come from the server.
                return await _requestProvider.PostAsync<ResponseObject<bool>>(GlobalSetting.Instance.ContactEndpoint + "/contact", formModel);
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
