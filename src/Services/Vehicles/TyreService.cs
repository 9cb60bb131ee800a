/*
 * Wraps the tyre endpoints: a filtered, paged overview built as a query string, the full list, one
 * tyre by id, and add, edit, delete and scrap calls. Each method returns a ResponseObject and
 * turns exceptions into its message, with one exception: the overview rethrows cancellation. Edit
 * and scrap take the target id from the binding they send, so the URL and body always name the
 * same tyre.
 */
using Microsoft.AppCenter.Crashes;
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Vehicles
{
    /// <summary>
    /// Tyre service
    /// </summary>
    public class TyreService : ITyreService
    {
        private readonly IRequestProvider _requestProvider;

        public TyreService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        /// <summary>
        /// Every filter is optional; a null value leaves its parameter out of the query entirely.
        /// </summary>
        public async Task<ResponseObject<PagedResult<TyreOverview>>> GetTyresOverview(
            string token, int? page = null, int? pageSize = null, string search = null, 
            int? casingId = null, int? patternId = null, int? sizeId = null, 
            int? vehicleId = null, bool? active = null, bool? mounted = null, int? siteId = null, LocationTypeFilter? locationType = null,
            bool? inspected = null, Guid? stockTakeId = null, bool? stockTakeLineFound = null, bool? excludeSite = null, bool? stockTakeLineChecked = null,
            bool? stockTakeLineIncorrectLocation = null, CancellationToken cancellationToken = default)
        {
            // The query starts after "?" and every parameter adds a leading "&", so page 2 with
            // size 20 gives ".../overview?&page=2&pageSize=20".
            string uri = $"{GlobalSetting.Instance.TyreEndpoint}/overview?";
            if (page.HasValue)
                uri += $"&page={page}";
            if (pageSize.HasValue)
                uri += $"&pageSize={pageSize}";
            // The search text is escaped, so "&", "#", "+" or "=" in it stay part of the term.
            if (!string.IsNullOrEmpty(search))
                uri += $"&search={Uri.EscapeDataString(search)}";
            if (casingId.HasValue)
                uri += $"&casingId={casingId}";
            if (patternId.HasValue)
                uri += $"&patternId={patternId}";
            if (sizeId.HasValue)
                uri += $"&sizeId={sizeId}";
            if (vehicleId.HasValue)
                uri += $"&vehicleId={vehicleId}";
            // Interpolated bools are written "True" or "False", so active=true adds
            // "&active=True".
            if (active.HasValue)
                uri += $"&active={active}";
            if (mounted.HasValue)
                uri += $"&mounted={mounted}";
            // The enum is written as its member name, not its number.
            if (locationType.HasValue)
                uri += $"&locationType={locationType}";
            if (inspected.HasValue)
                uri += $"&inspected={inspected}";
            if (siteId.HasValue)
                uri += $"&siteId={siteId}";
            // The Guid is written in its default hyphenated form.
            if (stockTakeId.HasValue)
                uri += $"&stockTakeId={stockTakeId}";
            if (stockTakeLineFound.HasValue)
                uri += $"&stockTakeLineFound={stockTakeLineFound}";
            if (excludeSite.HasValue)
                uri += $"&excludeSite={excludeSite}";
            if (stockTakeLineChecked.HasValue)
                uri += $"&stockTakeLineChecked={stockTakeLineChecked}";
            if (stockTakeLineIncorrectLocation.HasValue)
                uri += $"&stockTakeLineIncorrectLocation={stockTakeLineIncorrectLocation}";

            ResponseObject<PagedResult<TyreOverview>> responseObject =
                new ResponseObject<PagedResult<TyreOverview>>();
            try
            {

                // The cancellation token is passed to the provider so the GET can be stopped
                // mid-flight.
                PagedResult<TyreOverview> pagedResult =
                    await _requestProvider.GetAsync<PagedResult<TyreOverview>>(uri, token, cancellationToken);
                responseObject.Data = pagedResult;
                // If the result has null Data, this line throws after Data was already set,
                // leaving Data filled with IsSuccess not set.
                responseObject.Message = $"{pagedResult.Data.Count} Tyres found";
                responseObject.IsSuccess = true;
            }
            catch (TaskCanceledException ex)
            {
                // Cancellation escapes to the caller as an exception instead of becoming a failed
                // response.
                throw ex;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }

            return responseObject;
        }

        public async Task<ResponseObject<ObservableCollection<Tyre>>> GetTyres(string token)
        {
            ResponseObject<ObservableCollection<Tyre>> responseObject = new ResponseObject<ObservableCollection<Tyre>>();
            try
            {
                // One GET for all tyres; a null list makes the collection constructor throw into
                // the catch.
                var tyres = await _requestProvider.GetAsync<System.Collections.Generic.List<Tyre>>(GlobalSetting.Instance.TyreEndpoint, token);
                responseObject.Data = new ObservableCollection<Tyre>(tyres);
                responseObject.Message = responseObject.Data.Count.ToString() + " Tyres found.";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }

            return responseObject;
        }
        public async Task<ResponseObject<Tyre>> GetTyre(int Id, string token)
        {
            ResponseObject<Tyre> responseObject = new ResponseObject<Tyre>();
            try
            {
                // The id is a path segment, so Id 42 requests "<TyreEndpoint>/42".
                var tyre = await _requestProvider.GetAsync<Tyre>(GlobalSetting.Instance.TyreEndpoint + "/" + Id, token);
                responseObject.Data = tyre;
                responseObject.Message = "Tyre found";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }
            return responseObject;
        }

        public async Task<ResponseObject<Tyre>> AddTyre(TyreAddBinding tyreAddBinding, string token)
        {
            ResponseObject<Tyre> responseObject = new ResponseObject<Tyre>();
            try
            {
                // POST of the binding as body; the fourth argument is an empty string.
                var tyre = await _requestProvider.PostAsync<Tyre>(GlobalSetting.Instance.TyreEndpoint, tyreAddBinding, token, "");
                responseObject.Data = tyre;
                responseObject.Message = "Tyre Added";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }
            return responseObject;
        }

        public async Task<ResponseObject<Tyre>> EditTyre(TyreEditBinding tyreEditBinding, string token)
        {
            ResponseObject<Tyre> responseObject = new ResponseObject<Tyre>();
            try
            {
                // The URL uses the binding's Id, so editing tyre 15 sends a PUT to
                // "<TyreEndpoint>/15" with the same binding as body.
                var tyre = await _requestProvider.PutAsync<Tyre>(
                    GlobalSetting.Instance.TyreEndpoint + "/" + tyreEditBinding.Id, tyreEditBinding, token, "");
                responseObject.Data = tyre;
                responseObject.Message = "Tyre updated";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }
            return responseObject;
        }

        public async Task<ResponseObject<Tyre>> DeleteTyre(int Id, string token)
        {
            ResponseObject<Tyre> responseObject = new ResponseObject<Tyre>();
            try
            {
                // DeleteAsync returns no tyre, so Data is set to null even on success.
                await _requestProvider.DeleteAsync(GlobalSetting.Instance.TyreEndpoint + "/" + Id, token);
                responseObject.Data = null;
                responseObject.Message = "Tyre removed";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }
            return responseObject;
        }
        public async Task<ResponseObject<Tyre>> ScrapTyre(ScrapDataBindingModel scrapDataBindingModel, string token)
        {
            ResponseObject<Tyre> responseObject = new ResponseObject<Tyre>();
            try
            {
                // Scrapping is a PUT to "/scrap/{Id}", for example Id 7 gives
                // "<TyreEndpoint>/scrap/7", with the scrap model as body.
                var tyre = await _requestProvider.PutAsync<Tyre>(
                    GlobalSetting.Instance.TyreEndpoint + "/scrap/" + scrapDataBindingModel.Id, scrapDataBindingModel, token, "");
                responseObject.Data = tyre;
                responseObject.Message = "Tyre Scrapped";
                responseObject.IsSuccess = true;
            }
            catch (Exception ex)
            {
                responseObject.Message = ex.Message;
            }
            return responseObject;
        }
    }
}
