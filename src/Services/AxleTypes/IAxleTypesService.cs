/*
 * Declares fetching the axle type list using a token, wrapped in a ResponseObject.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.Vehicle;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.AxleTypes
{
    public interface IAxleTypesService
    {
        Task<ResponseObject<ObservableCollection<AxleType>>> GetAxleTypes(string token);
    }
}
