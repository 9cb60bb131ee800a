/*
 * Wraps the task endpoints under GlobalSetting.Instance.TasksEndpoint, sending each request
 * through IRequestProvider with the caller's token and returning the deserialized ResponseObject.
 * Methods take their id or model first and the token last. When a call throws, the catch builds a
 * ResponseObject that sets only Message, so IsSuccess keeps whatever default ResponseObject gives
 * it. GetTasks is the one method that lets cancellation escape instead of turning it into a
 * response.
 */
using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Services.RequestProvider;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices
{
    public class TasksService : ITaskService
    {
        /// <summary>
        /// Assigned only in the constructor and shared by every request.
        /// </summary>
        private readonly IRequestProvider _requestProvider;

        public TasksService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public async Task<ResponseObject<TaskItem>> Add(TaskAddBinding model, string token)
        {
            try
            {
                // POSTs to the bare endpoint with no id in the path; the reply is read as a
                // TaskItem.
                var response = await _requestProvider.PostAsync<ResponseObject<TaskItem>>(GlobalSetting.Instance.TasksEndpoint, model, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<TaskItem>()
                {
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<TaskItem>> Claim(int Id, TaskClaimBinding model, string token)
        {
            try
            {
                // PUTs to {Id}/Claim. Forward uses the same path with a user id appended; for
                // example, Id 15 and user u give "endpoint/15/Claim/u".
                var response = await _requestProvider.PutAsync<ResponseObject<TaskItem>>(GlobalSetting.Instance.TasksEndpoint + $"/{Id}/Claim", model, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<TaskItem>()
                {
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<TaskItem>> Delete(int Id, string token)
        {
            try
            {
                // DELETE on {Id}; the reply body is still read as a TaskItem.
                var response = await _requestProvider.DeleteAsync<ResponseObject<TaskItem>>(GlobalSetting.Instance.TasksEndpoint + $"/{Id}", token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<TaskItem>()
                {
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<TaskItem>> Forward(int Id, string UserId, TaskForwardBinding model, string token)
        {
            try
            {
                // UserId is inserted without escaping, so it must already be safe in a path; a
                // null UserId leaves the path ending in a slash.
                var response = await _requestProvider.PutAsync<ResponseObject<TaskItem>>(GlobalSetting.Instance.TasksEndpoint + $"/{Id}/Claim/{UserId}", model, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<TaskItem>()
                {
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<TaskBundle>> Get(int Id, string token)
        {
            try
            {
                // Same {Id} path as Delete, but with GET, and the reply is read as a TaskBundle
                // rather than a TaskItem.
                var response = await _requestProvider.GetAsync<ResponseObject<TaskBundle>>(GlobalSetting.Instance.TasksEndpoint + $"/{Id}", token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<TaskBundle>()
                {
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<TaskBundle>> GetLatestByProcessId(Guid ProcessId, string token)
        {
            try
            {
                // Looks up a task by process Guid instead of task id, through
                // process/{ProcessId}/task, and returns a TaskBundle as Get does.
                var response = await _requestProvider.GetAsync<ResponseObject<TaskBundle>>(GlobalSetting.Instance.TasksEndpoint + $"/process/{ProcessId}/task", token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<TaskBundle>()
                {
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<PagedResult<TaskItem>>> GetTasks(TaskSearchBinding query, string token, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // The search criteria travel as a POST body rather than a query string, and the
                // cancellation token is passed through to the provider.
                var response = await _requestProvider.PostAsync<ResponseObject<PagedResult<TaskItem>>>(GlobalSetting.Instance.TasksEndpoint + $"/search", query, token, null, cancellationToken);
                return response;
            }
            catch (TaskCanceledException ex)
            {
                // Rethrown so the caller sees the cancellation; without this clause the general
                // catch would turn it into a response. Only TaskCanceledException is singled out,
                // so other OperationCanceledException types still become responses.
                throw ex;
            }
            catch (Exception ex)
            {
                return new ResponseObject<PagedResult<TaskItem>>()
                {
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseObject<TaskItem>> Update(TaskUpdateBinding model, string token)
        {
            try
            {
                // The path id comes from model.Id. A null model therefore throws inside the try
                // and comes back as a response carrying that exception's message.
                var response = await _requestProvider.PutAsync<ResponseObject<TaskItem>>(GlobalSetting.Instance.TasksEndpoint + $"/{model.Id}", model, token);
                return response;
            }
            catch (Exception ex)
            {
                return new ResponseObject<TaskItem>()
                {
                    Message = ex.Message
                };
            }
        }
    }
}
