/*
 * Fetches fleets by posting a search to the fleets endpoint and returns the fleets from the paged
 * result. Errors are caught and reported through the response message.
 */
using Microsoft.AppCenter.Crashes;
using GarroVia.Core.Common;
using GarroVia.Core.Models.Fleet;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Fleets
{
    /// <summary>
    /// Fleet service for getting fleet details
    /// </summary>
    public class FleetService : IFleetService
    {
        private readonly IRequestProvider _requestProvider;

        public FleetService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        /// <summary>
        /// Get list of fleeets
        /// </summary>
        public async Task<ResponseObject<ObservableCollection<Fleet>>> GetFleets(string token)
        {
            ResponseObject<ObservableCollection<Fleet>> responseObject = new ResponseObject<ObservableCollection<Fleet>>();
            try
            {
                // Page 1 with int.MaxValue as the page size asks for every fleet in a single page,
                // so no further pages are requested.
                Models.APIModels.FleetSearchBinding fleetSearchBinding = new Models.APIModels.FleetSearchBinding()
                {
                    Page = 1,
                    PageSize = int.MaxValue
                };
                // The search is a POST to "/search" with the binding as body; the fourth argument
                // is an empty string.
                var fleetsSearch = await _requestProvider.PostAsync<Models.APIModels.PagedResult<Fleet>>(GlobalSetting.Instance.FleetsEndpoint + "/search", fleetSearchBinding, token, "");
                // Only the items of the paged result are kept; any paging totals it carries are
                // dropped.
                responseObject.Data = fleetsSearch.Data;
                responseObject.Message = responseObject.Data.Count.ToString() + " Fleets found.";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }

            return responseObject;
        }
    }
}
