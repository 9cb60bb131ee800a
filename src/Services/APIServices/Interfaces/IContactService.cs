/*
 * Sends a contact form; SendContactRequest takes only the form model and no token, and reports its
 * result as ResponseObject<bool>.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IContactService
    {
        Task<ResponseObject<bool>> SendContactRequest(ContactFormModel formModel);
    }
}
