/*
 * Adds observations, lists them, and adds an action under a given observation, all through the
 * injected request provider and the observations endpoint. Each method wraps the server's reply in
 * a ResponseObject with a fixed or count-based message, and any exception becomes a response whose
 * message is the exception text.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class ObservationService : IObservationService
    {
        private readonly IRequestProvider _requestProvider;

        public ObservationService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<Observation>> AddObservation(Observation Observation)
        {
            var response = new ResponseObject<Observation>();

            try
            {
                // Posted without a token to the endpoint root; the reply is the created
                // observation itself.
                var result = await _requestProvider.PostAsync<Observation>($"{GlobalSetting.Instance.ObservationsEndpoint}", Observation);

                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Observation added.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }

        public async Task<ResponseObject<ObservableCollection<Observation>>> GetObservations(string token)
        {
            var response = new ResponseObject<ObservableCollection<Observation>>();

            try
            {
                // Unlike the two add methods, this call passes the bearer token.
                var result = await _requestProvider.GetAsync<List<Observation>>(GlobalSetting.Instance.ObservationsEndpoint, token);

                // A null list makes this copy throw, and the catch turns it into a failed
                // response.
                response.Data = new ObservableCollection<Observation>(result);

                response.IsSuccess = true;

                // For example, 5 items give "5 Observations found."
                response.Message = $"{result.Count} Observations found.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }
        public async Task<ResponseObject<Action>> AddActionForObservation(int ObservationId, Action Action)
        {
            var response = new ResponseObject<Action>();

            try
            {
                // The action is posted under the observation's own path: id 12 gives
                // "{endpoint}/12/action". No token is passed.
                var result = await _requestProvider.PostAsync<Action>($"{GlobalSetting.Instance.ObservationsEndpoint}/{ObservationId}/action", Action);

                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Action created.";
            }
            catch (System.Exception ex)
            {
                // Data stays unset on failure, so callers should check IsSuccess before reading
                // it.
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
