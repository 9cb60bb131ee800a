/*
 * Fetches failure types with a token into an ObservableCollection wrapped in a ResponseObject, so
 * a bound list updates as items change.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IFailureTypeService
    {
        Task<ResponseObject<ObservableCollection<FailureType>>> GetFailureTypes(string token);
    }
}
