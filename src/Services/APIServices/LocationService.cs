/*
 * Adds a tyre card by posting it to the locations endpoint with a bearer token and wraps the card
 * the server returns in a ResponseObject.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class LocationService : ILocationService
    {
        private readonly IRequestProvider _requestProvider;

        public LocationService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<TyreCard>> AddTyreCard(TyreCard TyreCard, string Token)
        {
            var response = new ResponseObject<TyreCard>();

            try
            {
                // The endpoint is used as it stands, with no extra path. The reply is the card
                // itself, not a ResponseObject, so this method builds the wrapper.
                var result = await _requestProvider.PostAsync<TyreCard>($"{GlobalSetting.Instance.LocationsEndpoint}", TyreCard, Token);

                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Tyre card added.";
            }
            catch (System.Exception ex)
            {
                // On any exception Data stays unset and the message holds the error text.
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
