/*
 * Declares checking one permission's status, and requesting several at once. A multi-permission
 * request returns a dictionary from permission to status.
 */
using GarroVia.Core.Models.Permissions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.Permissions
{
    public interface IPermissionsService
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}
