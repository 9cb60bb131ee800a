using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class SitesService : ISitesService
    {
        private readonly IRequestProvider _requestProvider;

        public SitesService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<Site>> GetSite(string token, int siteId)
        {
            // Built before the try, so the site id goes straight into the path, for example
            // ".../sites/42".
            var endpoint = $"{GlobalSetting.Instance.SitesEndpoint}/{siteId}";

            var response = new ResponseObject<Site>();

            try
            {
                var result = await _requestProvider.GetAsync<Site>(endpoint, token);

                // The site is taken as the server returns it. A null result still sets IsSuccess
                // to true.
                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Site found.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns a list of Sites.
        /// </summary>
        /// <param name="siteTypeId">Used to filter the results by a specific SiteType.</param>
        /// <param name="active">Used to filter by active sites or not.</param>
        /// <param name="sortOrder">Sets the way in which the results are ordered. If no value is set then the default will be NameAsc.</param>
        /// <returns></returns>
        public async Task<ResponseObject<PagedResult<Site>>> GetSites(string token, int? page = null, int? pageSize = null, string search = null, int? siteTypeId = null, bool? active = null, SortOrders sortOrder = SortOrders.NameAsc, List<int> exclude = null, bool? Inspected = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only values the caller supplied are copied into the request, and unset ones stay at
            // the binding's defaults.
            var requestBinding = new SiteSearchBinding();

            var endpoint = $"{GlobalSetting.Instance.SitesEndpoint}/search";

            if (page.HasValue)
            {
                requestBinding.Page = page;
            }

            if (pageSize.HasValue)
            {
                requestBinding.PageSize = pageSize;
            }

            // An empty search string is treated like null and sent as no filter.
            if (search != null && search.Length > 0)
            {
                requestBinding.Search = search;
            }

            if (siteTypeId.HasValue)
            {
                requestBinding.SiteTypeId = siteTypeId;
            }

            if (active.HasValue)
            {
                requestBinding.Active = active;
            }

            // An empty exclude list is not sent, which matches passing null.
            if (exclude != null && exclude.Count > 0)
            {
                requestBinding.Exclude = exclude;
            }

            if (Inspected.HasValue)
            {
                requestBinding.Inspected = Inspected;
            }

            // Always sent. It falls back to NameAsc when the caller leaves sortOrder out.
            requestBinding.SortOrder = sortOrder;

            var response = new ResponseObject<PagedResult<Site>>();

            try
            {
                // A cancelled request ends in the catch below, as a failure like any other.
                var result = await _requestProvider.PostAsync<PagedResult<Site>>(endpoint, requestBinding, token, cancellationToken: cancellationToken);

                response.Data = result;
                response.IsSuccess = true;
                // If the result or its Data is null, this line throws after IsSuccess is set, and
                // the catch turns it back into a failure.
                response.Message = $"{result.Data.Count} Sites found.";
            }
            catch (System.Exception ex)
            {
                response.IsSuccess = false;
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
