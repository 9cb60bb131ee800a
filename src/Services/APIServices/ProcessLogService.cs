/*
 * Fetches the log entries of one process, identified by a Guid, from the process logs endpoint
 * with a bearer token and returns the server's ResponseObject unchanged.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class ProcessLogService : IProcessLogService
    {
        private readonly IRequestProvider _requestProvider;


        public ProcessLogService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<List<ProcessLog>>> Get(Guid processId, string token)
        {
            var response = new ResponseObject<List<ProcessLog>>();

            try
            {
                // The server's reply replaces the local object entirely, so its IsSuccess and
                // Message are what the caller sees.
                response = await _requestProvider.GetAsync<ResponseObject<List<ProcessLog>>>($"{GlobalSetting.Instance.ProcessLogsEndpoint}/process/{processId}", token);
            }
            catch (Exception ex)
            {
                // The assignment above did not happen, so the message is set on the empty object
                // created at the start.
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
