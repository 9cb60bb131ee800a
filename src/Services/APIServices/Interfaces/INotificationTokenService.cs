/*
 * AddOrUpdate sends an AddNotificationToken model together with the auth token string and returns
 * the resulting NotificationToken; these are two separate tokens.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface INotificationTokenService
    {
        Task<ResponseObject<NotificationToken>> AddOrUpdate(AddNotificationToken model, string token);
    }
}
