/*
 * Fetches the log entries of one process, identified by a Guid, as a List inside a ResponseObject.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IProcessLogService
    {
        Task<ResponseObject<List<ProcessLog>>> Get(Guid processId, string token);
    }
}
