/*
 * Searches tyre observations and marks one as resolved, through IRequestProvider against
 * GlobalSetting.Instance.TyreObservationEndpoint. Each method creates a fallback ResponseObject
 * that is returned only when the call throws, carrying just the exception message. On success the
 * provider's deserialized object is returned instead.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using GarroVia.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class TyreObservationService : ITyreObservationService
    {
        private readonly IRequestProvider _requestProvider;

        public TyreObservationService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<PagedResult<TyreObservation>>> Search(
            int? Page, int? PageSize, int? TyreLifeId, int? LocationId, int? InspectionId, bool? Resolved,
            List<int> tyreIds, string token)
        {
            ResponseObject<PagedResult<TyreObservation>> response = new ResponseObject<PagedResult<TyreObservation>>();
            try
            {
                // The separate filters are copied one for one into a TyreObservationSearchBinding
                // sent as the POST body. Null filters stay null in the binding, and the binding
                // holds the caller's tyreIds list itself rather than a copy.
                return await _requestProvider.PostAsync<ResponseObject<PagedResult<TyreObservation>>>(
                    GlobalSetting.Instance.TyreObservationEndpoint + "/search",
                    new TyreObservationSearchBinding { InspectionId = InspectionId, LocationId = LocationId, Page = Page, PageSize = PageSize, Resolved = Resolved, TyreIds = tyreIds, TyreLifeId = TyreLifeId },
                    token);
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }
            return response;
        }

        public async Task<ResponseObject<TyreObservation>> MarkAsResolved(int Id, string token)
        {
            ResponseObject<TyreObservation> response = new ResponseObject<TyreObservation>();
            try
            {
                // PUT with no body; for example, Id 42 gives "endpoint/42/Resolve", so the id in
                // the path is the only input.
                return await _requestProvider.PutAsync<ResponseObject<TyreObservation>>(
                    GlobalSetting.Instance.TyreObservationEndpoint + "/" + Id.ToString() + "/Resolve",
                    null, token);
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }
            return response;
        }
    }
}
