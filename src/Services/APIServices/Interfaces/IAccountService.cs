using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    using User = Models.APIModels.User;

    public interface IAccountService
    {
        /// <summary>
        /// page and pageSize are nullable, so either may be left unset.
        /// </summary>
        Task<ResponseObject<List<User>>> GetUsers(int? page, int? pageSize, string token);


    }
}
