/*
 * Fetches the user list from the account endpoint through the injected request provider and keeps
 * the result in memory, so later calls can answer without another request. Any exception is caught
 * and its text returned as the response message instead of being thrown.
 */
using Microsoft.AppCenter.Crashes;
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiUser = GarroVia.Core.Models.APIModels.User;

namespace GarroVia.Core.Services.APIServices
{
    public class AccountServices : IAccountService
    {
        private readonly IRequestProvider _requestProvider;

        /// <summary>
        /// In-memory cache filled by GetUsers and never cleared here; once it holds items, later
        /// calls ignore page, pageSize and token and return the same list.
        /// </summary>
        private List<ApiUser> Users;

        public AccountServices(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<List<ApiUser>>> GetUsers(int? page, int? pageSize, string token)
        {
            ResponseObject<List<ApiUser>> response = new ResponseObject<List<ApiUser>>();
            try
            {
                // A null or empty cache triggers a fetch, so if the first call returns zero users
                // the next call requests again.
                if (Users != null && Users.Count > 0)
                {
                    response.Data = Users;
                }
                else
                {
                    response.Data = await _requestProvider.GetAsync<List<ApiUser>>(GlobalSetting.Instance.AccountEndpoint + $"/users/{page}/{pageSize}", token);
                    Users = response.Data;
                }

                response.IsSuccess = true;
                response.Message = "Users result";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
