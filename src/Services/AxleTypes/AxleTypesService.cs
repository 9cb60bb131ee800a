/*
 * Loads every axle type from the axle types endpoint and returns them as an ObservableCollection
 * wrapped in a ResponseObject. A failed request, or a null list that the collection constructor
 * rejects, becomes the response message rather than an exception.
 */
using Microsoft.AppCenter.Crashes;
using GarroVia.Core.Common;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.AxleTypes
{
    public class AxleTypesService : IAxleTypesService
    {
        private readonly IRequestProvider _requestProvider;

        public AxleTypesService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        /// <summary>
        /// Get axle types
        /// </summary>
        /// <param name="token">User token</param>
        /// <returns>Observable collection of axle types</returns>
        public async Task<ResponseObject<ObservableCollection<AxleType>>> GetAxleTypes(string token)
        {
            ResponseObject<ObservableCollection<AxleType>> responseObject = new ResponseObject<ObservableCollection<AxleType>>();
            try
            {
                // One GET with the caller's token; no paging or filters are sent.
                var axleTypes = await _requestProvider.GetAsync<List<AxleType>>(GlobalSetting.Instance.AxleTypesEndpoint, token);
                responseObject.Data = new ObservableCollection<AxleType>(axleTypes);
                // The message is built before IsSuccess is set, so success is reported only after
                // the count is read, as in "5 Axle types found."
                responseObject.Message = responseObject.Data.Count.ToString() + " Axle types found.";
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
