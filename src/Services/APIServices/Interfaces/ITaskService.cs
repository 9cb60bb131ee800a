using GarroVia.Core.Common;
using GarroVia.Core.Models.APIModels;
using System.Threading;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    /// <summary>
    /// Unlike the stocktake service, the token comes last here. In Forward, UserId and token are
    /// both strings, so swapping them still compiles and sends the wrong value. Tasks are keyed by
    /// int, but GetLatestByProcessId takes a Guid. Get and GetLatestByProcessId return a
    /// TaskBundle, while the other calls return a TaskItem. Only GetTasks can be cancelled.
    /// </summary>
    public interface ITaskService
    {
        /// <summary>
        /// Search tasks by paramater
        /// </summary>
        /// <param name="query"></param>
        /// <param name="token"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<ResponseObject<PagedResult<TaskItem>>> GetTasks(
            TaskSearchBinding query,
            string token,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Create a new task
        /// </summary>
        /// <param name="model"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<TaskItem>> Add(TaskAddBinding model, string token);

        /// <summary>
        /// Update a task by id
        /// </summary>
        /// <param name="model"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<TaskItem>> Update(TaskUpdateBinding model, string token);

        /// <summary>
        /// Claim task by id
        /// </summary>
        /// <param name="Id">Task id</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<TaskItem>> Claim(int Id, TaskClaimBinding model, string token);

        /// <summary>
        /// Forward task by id and userId
        /// </summary>
        /// <param name="token"></param>
        /// <param name="Id">Task id</param>
        /// <param name="UserId">User id</param>
        /// <returns></returns>
        Task<ResponseObject<TaskItem>> Forward(int Id, string UserId, TaskForwardBinding model, string token);

        /// <summary>
        /// Get Task by Id
        /// </summary>
        /// <param name="Id">Task id</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<TaskBundle>> Get(int Id, string token);

        /// <summary>
        /// Get Latest Task by Process Id
        /// </summary>
        /// <param name="ProcessId">Process Id</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<TaskBundle>> GetLatestByProcessId(System.Guid ProcessId, string token);

        /// <summary>
        /// Delete task by Id
        /// </summary>
        /// <param name="Id">Task id</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<ResponseObject<TaskItem>> Delete(int Id, string token);
    }
}
