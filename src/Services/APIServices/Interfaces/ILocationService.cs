/*
 * Adds a tyre card with a token and returns a TyreCard in a ResponseObject; the parameter names
 * TyreCard and Token are capitalised.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.Vehicle;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface ILocationService
    {
        Task<ResponseObject<TyreCard>> AddTyreCard(TyreCard TyreCard, string Token);
    }
}
