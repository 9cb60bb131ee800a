/*
 * Fetches all failure types with a bearer token and wraps them in a ResponseObject holding an
 * ObservableCollection for binding, with a count message.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class FailureTypeService : IFailureTypeService
    {
        private readonly IRequestProvider _requestProvider;

        public FailureTypeService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<ObservableCollection<FailureType>>> GetFailureTypes(string token)
        {
            var response = new ResponseObject<ObservableCollection<FailureType>>();

            try
            {
                var result = await _requestProvider.GetAsync<List<FailureType>>(GlobalSetting.Instance.FailureTypesEndpoint, token);

                // A null list from the provider makes this constructor throw
                // ArgumentNullException, which the catch reports as a failure.
                response.Data = new ObservableCollection<FailureType>(result);

                response.IsSuccess = true;

                // For example, 3 items give "3 Failure Types found."
                response.Message = $"{result.Count} Failure Types found.";
            }
            catch (System.Exception ex)
            {
                // IsSuccess is set only on the success path, so here it keeps the value a new
                // ResponseObject starts with.
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
