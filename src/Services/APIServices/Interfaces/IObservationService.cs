/*
 * Observation contract: GetObservations lists observations with a token, while AddObservation and
 * AddActionForObservation take no token and return an Observation or an Action in a
 * ResponseObject.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IObservationService
    {
        Task<ResponseObject<ObservableCollection<Observation>>> GetObservations(string token);
        Task<ResponseObject<Observation>> AddObservation(Observation Observation);
        /// <summary>
        /// The Action is tied to the observation by its int id.
        /// </summary>
        Task<ResponseObject<Models.APIModels.Action>> AddActionForObservation(int ObservationId, Models.APIModels.Action Action);
    }
}
