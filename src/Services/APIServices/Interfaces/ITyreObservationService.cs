using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    /// <summary>
    /// No parameter of Search has a default, so every argument must be passed. The nullable ones
    /// can be left null, and tyreIds is set to null when it is not used. MarkAsResolved takes the
    /// id of a single tyre twin and returns that observation, not the whole page.
    /// </summary>
    public interface ITyreObservationService
    {
        /// <summary>
        /// Search for tyre observations / twins
        /// </summary>
        /// <param name="Page">Page number</param>
        /// <param name="PageSize">Size of items per page</param>
        /// <param name="TyreLifeId">tyre life id -> new | recap | scrapped</param>
        /// <param name="LocationId">locations</param>
        /// <param name="InspectionId">inspection id</param>
        /// <param name="Resolved">resolved true or false</param>
        /// <param name="tyreIds">search for several tyre ids at once set to null if not to be used</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<PagedResult<TyreObservation>>> Search(
            int? Page,
            int? PageSize,
            int? TyreLifeId,
            int? LocationId,
            int? InspectionId,
            bool? Resolved,
            List<int> tyreIds,
            string token);

        /// <summary>
        /// Mark single observation as resolved
        /// </summary>
        /// <param name="Id">tyre twin id</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<TyreObservation>> MarkAsResolved(int Id, string token);
    }
}
