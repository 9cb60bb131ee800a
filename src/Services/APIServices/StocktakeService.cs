/*
 * Maps each stocktake operation to one HTTP verb and path under
 * GlobalSetting.Instance.StocktakeEndpoint, sends it through IRequestProvider with the caller's
 * token, and returns the deserialized ResponseObject unchanged. Every method except Search reads
 * the server body as a ResponseObject<Stocktake>, so IsSuccess and Message on success come from
 * that body. Search receives a bare collection and builds its ResponseObject itself. The class
 * keeps no state between calls beyond the provider.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    /// <summary>
    /// Thin client over the stocktake endpoints. Each call turns an exception into a failed
    /// ResponseObject carrying the exception message, so callers check IsSuccess instead of
    /// catching.
    /// </summary>
    public class StocktakeService : IStocktakeService
    {
        /// <summary>
        /// Set once in the constructor and shared by every request.
        /// </summary>
        private readonly IRequestProvider _requestProvider;

        public StocktakeService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<Stocktake>> Add(string token, int siteId)
        {
            try
            {
                // Creates a stocktake for a site with a POST and a null body, so the site id
                // travels only in the path; for example, siteId 7 gives "endpoint/site/7".
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/site/{siteId}";
                var response = await _requestProvider.PostAsync<ResponseObject<Stocktake>>(uri, null, token);
                return response;
            }
            catch (Exception ex)
            {
                // Any exception the provider throws becomes IsSuccess false with the exception's
                // message. Each method below repeats this pattern, so callers never see the
                // exception itself.
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<Stocktake>> AddLine(string token, Guid stockTakeId, StockTakeLineBinding model)
        {
            try
            {
                // The line model goes by PUT to {stockTakeId}/lines; the Guid is interpolated in
                // its default hyphenated form.
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/{stockTakeId}/lines";
                return await _requestProvider.PutAsync<ResponseObject<Stocktake>>(uri, model, token);
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<Stocktake>> AddTyre(string token, Guid stockTakeId, TyreAddBindingStockTake model)
        {
            try
            {
                // AddTyre, CreateTyre and RemoveTyre all send a TyreAddBindingStockTake and differ
                // only in verb and path: PUT to tyres, POST to tyres/create, and PUT to
                // tyres/remove.
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/{stockTakeId}/tyres";
                var response = await _requestProvider.PutAsync<ResponseObject<Stocktake>>(uri, model, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }

        }

        public async Task<ResponseObject<Stocktake>> CreateTyre(string token, Guid stockTakeId, TyreAddBindingStockTake model)
        {
            try
            {
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/{stockTakeId}/tyres/create";
                var response = await _requestProvider.PostAsync<ResponseObject<Stocktake>>(uri, model, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<Stocktake>> Delete(string token, Guid stockTakeId)
        {
            try
            {
                // DELETE on the stocktake's own path; the reply is still read as a
                // ResponseObject<Stocktake>.
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/{stockTakeId}";
                var response = await _requestProvider.DeleteAsync<ResponseObject<Stocktake>>(uri, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<Stocktake>> Get(string token, Guid Id)
        {
            try
            {
                // Same path as Delete, but with GET.
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/{Id}";
                var response = await _requestProvider.GetAsync<ResponseObject<Stocktake>>(uri, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<Stocktake>> GetActive(string token, int SiteId)
        {
            try
            {
                // GetActive and GetLatest are both scoped to a site by its int id and differ only
                // in the last path segment, active or latest.
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/site/{SiteId}/active";
                var response = await _requestProvider.GetAsync<ResponseObject<Stocktake>>(uri, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<Stocktake>> GetLatest(string token, int SiteId)
        {
            try
            {
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/site/{SiteId}/latest";
                var response = await _requestProvider.GetAsync<ResponseObject<Stocktake>>(uri, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<Stocktake>> RemoveLine(string token, int tyreId, Guid stockTakeId)
        {
            try
            {
                // Unlike the other line and tyre calls, this one takes tyreId before stockTakeId,
                // and the tyre id ends the path; for example, tyreId 12 gives
                // "endpoint/{stockTakeId}/lines/12".
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/{stockTakeId}/lines/{tyreId}";
                var response = await _requestProvider.DeleteAsync<ResponseObject<Stocktake>>(uri, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<Stocktake>> RemoveTyre(string token, Guid stockTakeId, TyreAddBindingStockTake model)
        {
            try
            {

                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/{stockTakeId}/tyres/remove";
                var response = await _requestProvider.PutAsync<ResponseObject<Stocktake>>(uri, model, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// The defaults, page 1 and pageSize int.MaxValue, request everything in one page. siteId
        /// and status are added to the query only when they have values.
        /// </summary>
        public async Task<ResponseObject<System.Collections.ObjectModel.ObservableCollection<Stocktake>>> Search(string token, int page = 1, int pageSize = int.MaxValue, int? siteId = null, StockTakeStatus? status = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // For example, page 2, pageSize 20 and siteId 5 with a status give
            // "endpoint/search?page=2&pageSize=20&siteId=5&status=Name". The enum is written by
            // its member name, not its number.
            var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/search?page={page}&pageSize={pageSize}";
            if (siteId.HasValue)
            {
                uri += $"&siteId={siteId}";
            }
            if (status.HasValue)
            {
                uri += $"&status={status}";
            }
            // Created before the try so that both the success path and the catch fill the same
            // object. The provider returns the bare collection, so success and message must be set
            // here.
            ResponseObject<System.Collections.ObjectModel.ObservableCollection<Stocktake>> response = new ResponseObject<System.Collections.ObjectModel.ObservableCollection<Stocktake>>();
            try
            {
                // If the provider throws when cancellationToken fires, the general catch below
                // returns that as a failed response instead of letting it propagate.
                var result = await _requestProvider.GetAsync<System.Collections.ObjectModel.ObservableCollection<Stocktake>>(uri, token, cancellationToken);
                response.Data = result;
                response.IsSuccess = true;
                // If the provider returns null, reading Count throws and the catch reports a
                // failure. Otherwise the message gives the count, for example "3 Stocktakes
                // found.".
                response.Message = $"{result.Count} Stocktakes found.";
            }
            catch (Exception ex)
            {
                response.IsSuccess = false;
                response.Message = ex.Message;
            }

            return response;
        }

        public async Task<ResponseObject<Stocktake>> Submit(string token, Guid stockTakeId)
        {
            try
            {
                // Like Add, this is a POST with a null body; the stocktake id in the path is the
                // only input.
                var uri = $"{GlobalSetting.Instance.StocktakeEndpoint}/{stockTakeId}/submit";
                return await _requestProvider.PostAsync<ResponseObject<Stocktake>>(uri, null, token);
            }
            catch (Exception ex)
            {
                return new ResponseObject<Stocktake>()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
    }
}
