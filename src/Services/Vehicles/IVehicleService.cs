/*
 * Declares vehicle API calls that take a token. They return the whole vehicle list, one vehicle by
 * id, or a paged, filtered overview, each wrapped in a ResponseObject.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Vehicles
{
    public interface IVehicleService
    {
        Task<ResponseObject<ObservableCollection<Vehicle>>> GetVehiclesAsync(string token);
        Task<ResponseObject<Vehicle>> GetVehicleAsync(int id, string token);

        /// <summary>
        /// Every filter after the token defaults to null, so callers name only the ones they need.
        /// The exclude filter takes a list of ints, and the cancellation token lets a running query
        /// be abandoned.
        /// </summary>
        Task<ResponseObject<PagedResult<VehicleOverview>>> GetVehiclesOverviewAsync(
            string token,
            int? page = default,
            int? pageSize = default,
            string search = null,
            int? fleetId = default,
            bool? active = default,
            bool? inspected = default,
            Guid? VehicleCategoryId = default,
            List<int> exclude = null,
            CancellationToken cancellationToken = default
            );
    }
}
