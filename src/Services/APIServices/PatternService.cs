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
    public class PatternService : IPatternService
    {
        private readonly IRequestProvider _requestProvider;

        /// <summary>
        /// Set on the first successful fetch and cleared when a pattern is added. While it is set,
        /// calls ignore the token and return this list.
        /// </summary>
        public List<Pattern> PatternsCache { get; set; }

        public PatternService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<Pattern>> AddPattern(Pattern Pattern)
        {
            var response = new ResponseObject<Pattern>();

            try
            {
                // Posted without a token. The cache is cleared, so the next fetch includes the new
                // pattern.
                var result = await _requestProvider.PostAsync<Pattern>($"{GlobalSetting.Instance.PatternsEndpoint}", Pattern);

                PatternsCache = null;
                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Pattern added.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }

        public async Task<ResponseObject<ObservableCollection<Pattern>>> GetPatterns(string token)
        {
            var response = new ResponseObject<ObservableCollection<Pattern>>();

            try
            {
                if (PatternsCache != null)
                {
                    // A fresh copy is built on each call: screens rename the patterns they are given,
                    // and the cached ones must keep their names.
                    response.Data = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Pattern>>(Newtonsoft.Json.JsonConvert.SerializeObject(PatternsCache));

                    response.IsSuccess = true;

                    // Reports the count of the cached list. No server call happens on this path.
                    response.Message = $"{PatternsCache.Count} Patterns found.";

                    return response;
                }

                var result = await _requestProvider.GetAsync<List<Pattern>>(GlobalSetting.Instance.PatternsEndpoint, token);

                // Stored before wrapping. A null result is cached, then throws below, and is
                // retried on the next call.
                this.PatternsCache = result;

                response.Data = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Pattern>>(Newtonsoft.Json.JsonConvert.SerializeObject(result));

                response.IsSuccess = true;

                // Example: 8 patterns give "8 Patterns found.".
                response.Message = $"{result.Count} Patterns found.";
            }
            catch (System.Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
