/*
 * Make lookup contract: GetMakes fetches with a token, AddMake takes none, and MakesCache exposes
 * a get-only List supplied by the implementer.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IMakeService
    {
        Task<ResponseObject<ObservableCollection<Make>>> GetMakes(string token);
        Task<ResponseObject<Make>> AddMake(Make Make);
        List<Make> MakesCache { get; }
    }
}
