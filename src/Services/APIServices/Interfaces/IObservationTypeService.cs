/*
 * Observation type contract: GetObservationTypes fetches with a token into an
 * ObservableCollection, and AddObservationType takes no token and returns one ObservationType.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IObservationTypeService
    {
        Task<ResponseObject<ObservableCollection<ObservationType>>> GetObservationTypes(string token);
        Task<ResponseObject<ObservationType>> AddObservationType(ObservationType ObservationType);
    }
}
