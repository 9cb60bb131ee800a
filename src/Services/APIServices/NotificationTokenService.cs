/*
 * Registers or updates a device's notification token and removes the token for a device, both
 * against the notification token endpoint with a bearer token. Each call returns the server's
 * ResponseObject as received, and an exception becomes a fresh response carrying only its message.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class NotificationTokenService : INotificationTokenService
    {
        private readonly IRequestProvider _requestProvider;


        public NotificationTokenService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }


        public async Task<ResponseObject<NotificationToken>> AddOrUpdate(AddNotificationToken model, string token)
        {
            try
            {
                string endpoint = GlobalSetting.Instance.NotificationTokenEndpoint;

                // The reply is deserialized directly as ResponseObject<NotificationToken>, so
                // success and data come from the server.
                return await _requestProvider.PostAsync<ResponseObject<NotificationToken>>(endpoint, model, token);
            }
            catch (Exception ex)
            {
                return new ResponseObject<NotificationToken>() { Message = ex.Message };
            }
        }

        /// <summary>
        /// Despite its name, this overload sends a DELETE for the device rather than a POST.
        /// </summary>
        public async Task<ResponseObject<bool>> AddOrUpdate(string DeviceId, string token)
        {
            try
            {
                string endpoint = GlobalSetting.Instance.NotificationTokenEndpoint;

                // No separator is added, so the endpoint setting must end with "/": for example
                // "tokens/" and device "abc" give "tokens/device/abc".
                return await _requestProvider.DeleteAsync<ResponseObject<bool>>(endpoint + $"device/{DeviceId}", token);
            }
            catch (Exception ex)
            {
                return new ResponseObject<bool>() { Message = ex.Message };
            }
        }
    }
}
