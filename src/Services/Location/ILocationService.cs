using GarroVia.Core.Models.Location;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Location
{
    public interface ILocationService
    {
        Task UpdateUserLocation(Models.Location.Location newLocReq, string token);
    }

    public interface ILocationServiceImplementation
    {
        double DesiredAccuracy { get; set; }

        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        /// <summary>
        /// Timeout and cancellation token are both nullable and default to null, so either can be
        /// omitted.
        /// </summary>
        Task<Position> GetPositionAsync(System.TimeSpan? timeout = null, System.Threading.CancellationToken? token = null);
    }
}
