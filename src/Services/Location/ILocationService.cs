/*
 * Declares updating the user's location from a Location model and a token.
 */
using GarroVia.Core.Models.Location;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Location
{
    public interface ILocationService
    {
        Task UpdateUserLocation(Models.Location.Location newLocReq, string token);
    }
}
