using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    /// <summary>
    /// Every call takes the bearer token as a plain string and wraps its result in ResponseObject.
    /// All calls that change lines or tyres return the whole Stocktake rather than the single line.
    /// Stocktakes are keyed by Guid, while sites and tyres use int ids; RemoveLine, for example,
    /// takes an int tyreId and a Guid stocktake id. Search with its defaults asks for page 1 with a
    /// page size of Int32.MaxValue, so every match comes back in one page. Leaving siteId or status
    /// null applies no filter for it. AddTyre and CreateTyre take the same binding type: AddTyre
    /// marks a tyre already added during the stocktake, and CreateTyre makes a new tyre first. Only
    /// Search accepts a CancellationToken.
    /// </summary>
    public interface IStocktakeService
    {
        /// <summary>
        /// Search Stocktakes made by users
        /// </summary>
        /// <param name="token"></param>
        /// <param name="page">defaults to 1</param>
        /// <param name="pageSize">defaults to max. int</param>
        /// <param name="siteId">!optional</param>
        /// <param name="status">!optional</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<ResponseObject<ObservableCollection<Stocktake>>> Search(
            string token, 
            int page = 1, 
            int pageSize = Int32.MaxValue,
            int? siteId = null,
            StockTakeStatus? status = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Create new Stocktake
        /// </summary>
        /// <param name="token"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> Add(string token, int siteId);

        /// <summary>
        /// Get the active Stocktake by Site Id
        /// </summary>
        /// <param name="token"></param>
        /// <param name="SiteId"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> GetActive(string token, int SiteId);

        /// <summary>
        /// Get the latest submitted Stocktake by Site Id
        /// </summary>
        /// <param name="token"></param>
        /// <param name="SiteId"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> GetLatest(string token, int SiteId);

        /// <summary>
        /// Find Stocktake by Id
        /// </summary>
        /// <param name="token"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> Get(string token, Guid Id);

        /// <summary>
        /// Add stock take line (mark a tyre by inspection | found)
        /// </summary>
        /// <param name="token"></param>
        /// <param name="stockTakeId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> AddLine(string token, Guid stockTakeId, StockTakeLineBinding model);

        /// <summary>
        /// Marks a tyre that is added during the stock take as submitted
        /// </summary>
        /// <param name="token"></param>
        /// <param name="stockTakeId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> AddTyre(string token, Guid stockTakeId, TyreAddBindingStockTake model);

        /// <summary>
        /// Create a new tyre and add it to the stocktake
        /// </summary>
        /// <param name="token"></param>
        /// <param name="stockTakeId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> CreateTyre(string token, Guid stockTakeId, TyreAddBindingStockTake model);

        /// <summary>
        /// Unmark a tyre that is added during the stock take as submitted
        /// </summary>
        /// <param name="token"></param>
        /// <param name="stockTakeId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> RemoveTyre(string token, Guid stockTakeId, TyreAddBindingStockTake model);

        /// <summary>
        /// Remove a Stocktake line
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tyreId"></param>
        /// <param name="stockTakeId"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> RemoveLine(string token, int tyreId, Guid stockTakeId);

        /// <summary>
        /// Delete Stocktake
        /// </summary>
        /// <param name="token"></param>
        /// <param name="stockTakeId"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> Delete(string token, Guid stockTakeId);

        /// <summary>
        /// Submit Stocktake
        /// </summary>
        /// <param name="token"></param>
        /// <param name="stockTakeId"></param>
        /// <returns></returns>
        Task<ResponseObject<Stocktake>> Submit(string token, Guid stockTakeId);
    }
}
