/*
 * Fetches all site types with a bearer token and returns them as an ObservableCollection in a
 * ResponseObject, with success and a count message set only when the request and copy both
 * succeed.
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
    public class SiteTypesService : ISiteTypesService
    {
        private readonly IRequestProvider _requestProvider;

        public SiteTypesService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<ObservableCollection<SiteType>>> GetSiteTypes(string token)
        {
            var response = new ResponseObject<ObservableCollection<SiteType>>();

            try
            {
                // A fresh request each call; the result is not cached.
                var result = await _requestProvider.GetAsync<List<SiteType>>(GlobalSetting.Instance.SiteTypesEndpoint, token);

                // Each site type object from the reply is placed into a new collection; a null
                // reply throws here.
                response.Data = new ObservableCollection<SiteType>(result);

                response.IsSuccess = true;

                // For example, 4 items give "4 Site Types found."
                response.Message = $"{result.Count} Site Types found.";
            }
            catch (System.Exception ex)
            {
                // Failures from the network, deserialization or the copy all end here as message
                // text.
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
