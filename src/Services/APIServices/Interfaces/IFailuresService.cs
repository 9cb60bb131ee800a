/*
 * Fetches failures with a token into an ObservableCollection wrapped in a ResponseObject, so a
 * bound list updates as items change.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IFailuresService
    {
        Task<ResponseObject<ObservableCollection<Failure>>> GetFailures(string token);
    }
}
