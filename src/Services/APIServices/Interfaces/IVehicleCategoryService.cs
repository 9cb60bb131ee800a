/*
 * Declares fetching all vehicle categories with a token, plus a collection property of categories.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IVehicleCategoryService
    {
        Task<ResponseObject<List<VehicleCategory>>> GetAll(string token);

        /// <summary>
        /// An ObservableCollection raises change notifications for data-bound views.
        /// </summary>
        ObservableCollection<VehicleCategory> VehicleCategories { get; }
    }
}
