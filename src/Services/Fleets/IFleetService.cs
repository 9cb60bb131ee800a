/*
 * Declares fetching the fleet list with a token, returned in a ResponseObject.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.Fleet;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Fleets
{
    public interface IFleetService
    {
        Task<ResponseObject<ObservableCollection<Fleet>>> GetFleets(string token);
    }
}
