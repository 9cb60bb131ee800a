/*
 * Sends a user's new location to the server as a POST through the injected request provider,
 * passing along the given token.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Location;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Location
{
    public class LocationService : ILocationService
    {
        private readonly IRequestProvider _requestProvider;

        public LocationService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task UpdateUserLocation(Models.Location.Location newLocReq, string token)
        {
            UriBuilder builder = new UriBuilder(GlobalSetting.Instance.LocationEndpoint);
            // Assigning Path replaces any path already in LocationEndpoint rather than extending
            // it, so only the scheme, host and port of the endpoint are kept.
            builder.Path = "api/v1/locations";
            string uri = builder.ToString();

            await _requestProvider.PostAsync<Models.Location.Location>(uri, newLocReq, token);
        }
    }
}
