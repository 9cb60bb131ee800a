/*
 * Adds tyre sizes and fetches the list of sizes, keeping the first successfully fetched list in
 * memory. Later GetSizes calls are answered from that cache without a request or the token, and
 * AddSize leaves the cache as it is.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class SizeService : ISizeService
    {
        private readonly IRequestProvider _requestProvider;

        /// <summary>
        /// Null until a fetch succeeds; this class never clears it, so a size added afterwards is
        /// not returned by GetSizes.
        /// </summary>
        public List<Size> SizesCache { get; set; }

        public SizeService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<Size>> AddSize(Size Size)
        {
            var response = new ResponseObject<Size>();

            try
            {
                // Posted without a token; the created size comes back as the reply body.
                var result = await _requestProvider.PostAsync<Size>($"{GlobalSetting.Instance.SizeEndpoint}", Size);

                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Size added.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }

        public async Task<ResponseObject<ObservableCollection<Size>>> GetSizes(string token)
        {
            var response = new ResponseObject<ObservableCollection<Size>>();

            try
            {
                // A set cache short-circuits the request, so the token passed in is not used.
                if (SizesCache != null)
                {
                    // Wraps the cached Size objects themselves; changing an item in the returned
                    // collection changes the cached one too.
                    response.Data = new ObservableCollection<Size>(SizesCache);

                    response.IsSuccess = true;

                    response.Message = $"{SizesCache.Count} Sizes found.";

                    return response;
                }

                // On failure the cache is left null, so the next call requests the list again.
                var result = await _requestProvider.GetAsync<List<Size>>(GlobalSetting.Instance.SizeEndpoint, token);

                // A null list is cached as null, and the copy below then throws into the catch.
                this.SizesCache = result;

                response.Data = new ObservableCollection<Size>(result);

                response.IsSuccess = true;

                response.Message = $"{result.Count} Sizes found.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
