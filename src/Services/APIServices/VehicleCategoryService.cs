/*
 * Loads all vehicle categories from GlobalSetting.Instance.VehicleCategoryEndpoint and returns the
 * response. On a successful response it also keeps the categories in VehicleCategories, so later
 * readers can use them without another request.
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
    public class VehicleCategoryService : IVehicleCategoryService
    {
        private readonly IRequestProvider _requestProvider;

        public VehicleCategoryService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        /// <summary>
        /// Null until GetAll first succeeds. Each success assigns a new collection, so anyone
        /// holding the earlier instance keeps the old items.
        /// </summary>
        public ObservableCollection<VehicleCategory> VehicleCategories { get; set; }
        public async Task<ResponseObject<List<VehicleCategory>>> GetAll(string token)
        {
            ResponseObject<List<VehicleCategory>> response = new ResponseObject<List<VehicleCategory>>();
            try
            {
                response = await _requestProvider.GetAsync<ResponseObject<List<VehicleCategory>>>(GlobalSetting.Instance.VehicleCategoryEndpoint, token);

                // A failed response leaves the previous list in place.
                if (response.IsSuccess)
                {
                    VehicleCategories = new ObservableCollection<VehicleCategory>(response.Data);
                }

            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }
            return response;
        }
    }
}
