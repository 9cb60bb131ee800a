/*
 * Declares tyre API calls. Each call takes a token string and returns its data in a ResponseObject
 * wrapper. The calls cover a filtered, paged overview query, a full list, a single-tyre fetch by
 * id, add, edit, delete by id, and scrapping a tyre.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface ITyreService
    {
        /// <summary>
        /// Every filter after the token is optional and defaults to null. A caller therefore passes
        /// the token plus named arguments for only the filters it needs. The cancellation token
        /// lets an in-flight search be abandoned.
        /// </summary>
        Task<ResponseObject<PagedResult<TyreOverview>>> GetTyresOverview(
            string token,
            int? page = default,
            int? pageSize = default,
            string search = null,
            int? casingId = default,
            int? patternId = default,
            int? sizeId = default,
            int? vehicleId = default,
            bool? active = default,
            bool? mounted = default,
            int? siteId = default,
            LocationTypeFilter? locationType = default,
            bool? inspected = default,
            Guid? stockTakeId = default,
            bool? stockTakeLineFound = default,
            bool? excludeSite = default,
            bool? stockTakeLineChecked = default,
            bool? stockTakeLineIncorrectLocation = default,
            CancellationToken cancellationToken = default
            );

        /// <summary>
        /// Returns the whole collection with no paging or filters, unlike the overview query.
        /// </summary>
        Task<ResponseObject<ObservableCollection<Tyre>>> GetTyres(string token);
        Task<ResponseObject<Tyre>> GetTyre(int Id, string token);
        /// <summary>
        /// Adding and editing take separate binding models, TyreAddBinding and TyreEditBinding,
        /// rather than a Tyre.
        /// </summary>
        Task<ResponseObject<Tyre>> AddTyre(TyreAddBinding tyreAddBinding, string token);
        Task<ResponseObject<Tyre>> EditTyre(TyreEditBinding tyreEditBinding, string token);
        Task<ResponseObject<Tyre>> DeleteTyre(int Id, string token);

        /// <summary>
        /// Creates a scrap of a tyre
        /// </summary>
        /// <param name="scrapDataBindingModel">Tyre scrap binding</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<Tyre>> ScrapTyre(ScrapDataBindingModel scrapDataBindingModel, string token);
    }
}
