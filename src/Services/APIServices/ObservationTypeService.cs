/*
 * Adds observation types and lists them through the observation types endpoint, wrapping each
 * server reply in a ResponseObject. The list call sends a bearer token and returns an
 * ObservableCollection with a count message, while the add call sends no token and returns the
 * created type.
 */
using GarroVia.Core.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;

namespace GarroVia.Core.Services.APIServices
{
    public class ObservationTypeService : IObservationTypeService
    {
        private readonly IRequestProvider _requestProvider;

        public ObservationTypeService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<ObservationType>> AddObservationType(ObservationType ObservationType)
        {
            var response = new ResponseObject<ObservationType>();

            try
            {
                // The reply is the created type itself, placed into Data with a fixed message.
                var result = await _requestProvider.PostAsync<ObservationType>($"{GlobalSetting.Instance.ObservationTypesEndpoint}", ObservationType);

                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Observation type added.";
            }
            catch (System.Exception ex)
            {
                // Only the exception text is kept, and IsSuccess stays at its starting value.
                response.Message = ex.Message;
            }

            return response;
        }

        public async Task<ResponseObject<ObservableCollection<ObservationType>>> GetObservationTypes(string token)
        {
            var response = new ResponseObject<ObservableCollection<ObservationType>>();

            try
            {
                // The whole list is fetched on every call; nothing is cached here.
                var result = await _requestProvider.GetAsync<List<ObservationType>>(GlobalSetting.Instance.ObservationTypesEndpoint, token);

                // Copying a null list throws ArgumentNullException, so an empty reply body
                // surfaces as a failure in the catch.
                response.Data = new ObservableCollection<ObservationType>(result);

                response.IsSuccess = true;

                // For example, 2 items give "2 Observation types found."
                response.Message = $"{result.Count} Observation types found.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
