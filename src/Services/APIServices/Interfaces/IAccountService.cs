/*
 * Account API contract; the ApiUser alias pins User to the API model type, and GetUsers wraps the
 * user list in a ResponseObject.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiUser = GarroVia.Core.Models.APIModels.User;

namespace GarroVia.Core.Services.APIServices.Interfaces
{

    public interface IAccountService
    {
        /// <summary>
        /// page and pageSize may be null, and the token is passed with each call.
        /// </summary>
        Task<ResponseObject<List<ApiUser>>> GetUsers(int? page, int? pageSize, string token);


    }
}
