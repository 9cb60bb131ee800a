/*
 * Adds makes and fetches the list of makes, keeping the first successfully fetched list in memory.
 * Later GetMakes calls answer from that cache with no request, and AddMake does not change it.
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
    public class MakeService : IMakeService
    {
        private readonly IRequestProvider _requestProvider;
        
        /// <summary>
        /// Null until a fetch succeeds; nothing in this class resets it, so a make added afterwards
        /// is missing from GetMakes results.
        /// </summary>
        public List<Make> MakesCache { get; set; }

        public MakeService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<Make>> AddMake(Make Make)
        {
            var response = new ResponseObject<Make>();

            try
            {
                // Posted without a token; the server's reply is the created make itself.
                var result = await _requestProvider.PostAsync<Make>($"{GlobalSetting.Instance.MakesEndpoint}", Make);

                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Make added.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }

        public async Task<ResponseObject<ObservableCollection<Make>>> GetMakes(string token)
        {
            var response = new ResponseObject<ObservableCollection<Make>>();

            try
            {
                // On a cache hit the token is ignored and no request is made.
                if (MakesCache != null)
                {
                    // The collection is new, but it holds the same Make objects as the cache, so
                    // edits to an item also change the cached one.
                    response.Data = new ObservableCollection<Make>(MakesCache);

                    response.IsSuccess = true;

                    response.Message = $"{MakesCache.Count} Makes found.";

                    return response;
                }

                // If this throws, the cache stays null and the next call tries the server again.
                var result = await _requestProvider.GetAsync<List<Make>>(GlobalSetting.Instance.MakesEndpoint, token);

                // Stored before the copy below, so a null list is cached as null and the copy then
                // throws into the catch.
                this.MakesCache = result;

                response.Data = new ObservableCollection<Make>(result);

                response.IsSuccess = true;

                response.Message = $"{result.Count} Makes found.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
