/*
 * Loads all actions from the actions endpoint and returns them as an ObservableCollection inside a
 * ResponseObject, with the count in the message. Any exception is turned into the response message
 * instead of being thrown.
 */
using Microsoft.AppCenter.Crashes;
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
    public class ActionService : IActionService
    {
        private readonly IRequestProvider _requestProvider;
        public ActionService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<ObservableCollection<Models.APIModels.Action>>> GetActions(string token)
        {
            ResponseObject<ObservableCollection<Models.APIModels.Action>> response = new ResponseObject<ObservableCollection<Models.APIModels.Action>>();
            try
            {
                var actions = await _requestProvider.GetAsync<List<Models.APIModels.Action>>(GlobalSetting.Instance.ActionsEndpoint, token);
                // ObservableCollection's constructor throws on a null list, so a null result from
                // the provider ends in the catch below with IsSuccess not set.
                response.Data = new ObservableCollection<Models.APIModels.Action>(actions);
                response.IsSuccess = true;
                // The count comes from the fetched list; for example, three items give "3 Actions
                // found."
                response.Message = $"{actions.Count} Actions found.";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
