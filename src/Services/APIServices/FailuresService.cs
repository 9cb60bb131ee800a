/*
 * Fetches every failure with a bearer token and returns them as an ObservableCollection inside a
 * ResponseObject, with the count in the message.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class FailuresService : IFailuresService
    {
        private readonly IRequestProvider _requestProvider;

        public FailuresService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<ObservableCollection<Failure>>> GetFailures(string token)
        {
            var response = new ResponseObject<ObservableCollection<Failure>>();

            try
            {
                var result = await _requestProvider.GetAsync<List<Failure>>(GlobalSetting.Instance.FailuresEndpoint, token);

                // The list is copied into a new collection; a null list throws here and is
                // reported by the catch.
                response.Data = new ObservableCollection<Failure>(result);

                response.IsSuccess = true;

                // For example, 12 items give "12 Failures found."
                response.Message = $"{result.Count} Failures found.";
            }
            catch (System.Exception ex)
            {
                // Any exception from the request or the copy ends up only as the message text.
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
