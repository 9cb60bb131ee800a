/*
 * Reads vehicles from the vehicles endpoint: a filtered, paged overview sent as a POST body, the
 * full list, and one vehicle by id. Each method wraps its result in a ResponseObject and turns any
 * exception into the message. Unlike the tyre overview, the filters travel in a
 * VehicleSearchBinding rather than a query string, and cancellation is not rethrown, so a
 * cancelled search comes back as a failed response whose message is the exception text.
 */
using Microsoft.AppCenter.Crashes;
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Vehicles
{
    /// <summary>
    /// Vehile service 
    /// </summary>
    public class VehicleService : IVehicleService
    {
        private readonly IRequestProvider _requestProvider;

        public VehicleService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<PagedResult<VehicleOverview>>> GetVehiclesOverviewAsync(
            string token, int? page = null, int? pageSize = null, string search = null, 
            int? fleetId = null, bool? active = null, bool? inspected = null, Guid? VehicleCategoryId = null, List<int> exclude = null,
            CancellationToken cancellationToken = default)
        {
            // Properties whose parameter is absent keep whatever defaults VehicleSearchBinding
            // gives them.
            VehicleSearchBinding vehicleSearchBinding = new VehicleSearchBinding();
            string uri = $"{GlobalSetting.Instance.VehiclesEndpoint}/overview";
            if (page.HasValue)
                vehicleSearchBinding.Page = page.Value;
            if (pageSize.HasValue)
                vehicleSearchBinding.PageSize = pageSize.Value;
            // An empty search string is treated like null and leaves Search unset.
            if (!string.IsNullOrEmpty(search))
                vehicleSearchBinding.Search = search;
            if (fleetId.HasValue)
                vehicleSearchBinding.FleetId = fleetId;
            if (active.HasValue)
                vehicleSearchBinding.Active = active;
            if (inspected.HasValue)
                vehicleSearchBinding.Inspected = inspected;
            if (VehicleCategoryId.HasValue)
                vehicleSearchBinding.VehicleCategoryId = VehicleCategoryId.Value;
            // An empty exclude list is treated like null, so Exclude is only set when there are
            // ids to exclude.
            if (exclude != null && exclude.Count > 0)
                vehicleSearchBinding.Exclude = exclude;

            ResponseObject<PagedResult<VehicleOverview>> responseObject =
                new ResponseObject<PagedResult<VehicleOverview>>();
            try
            {
                // The cancellation token is passed by name, which skips the provider's other
                // optional parameters.
                responseObject.Data =
                    await _requestProvider.PostAsync<PagedResult<VehicleOverview>>(uri, vehicleSearchBinding, token, cancellationToken: cancellationToken);
                // No count is put in this message, and a null result still counts as success.
                responseObject.Message = "Vehicles found.";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                // A TaskCanceledException also lands here and becomes the message instead of
                // propagating.
                responseObject.Message = ex.Message;
            }

            return responseObject;
        }

        public async Task<ResponseObject<ObservableCollection<Vehicle>>> GetVehiclesAsync(string token)
        {
            ResponseObject<ObservableCollection<Vehicle>> responseObject = new ResponseObject<ObservableCollection<Vehicle>>();
            try
            {
                var vehicles = await _requestProvider.GetAsync<List<Vehicle>>(GlobalSetting.Instance.VehiclesEndpoint, token);
                // A null list makes the collection constructor throw, which the catch reports as
                // the message.
                responseObject.Data = new ObservableCollection<Vehicle>(vehicles);
                responseObject.Message = responseObject.Data.Count.ToString() + " Vehicles found.";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }

            return responseObject;
        }

        public async Task<ResponseObject<Vehicle>> GetVehicleAsync(int id, string token)
        {
            ResponseObject<Vehicle> responseObject = new ResponseObject<Vehicle>();
            try
            {
                // The id is a path segment, so id 9 requests "<VehiclesEndpoint>/9".
                var vehicle = await _requestProvider.GetAsync<Vehicle>(GlobalSetting.Instance.VehiclesEndpoint + $"/{id}", token);
                responseObject.Data = vehicle;
                responseObject.Message = "Vehicle found";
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
