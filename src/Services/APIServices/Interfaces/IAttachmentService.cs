/*
 * Attachment contract keyed by location id and file name: GetFileUrl returns a URL string
 * synchronously with no token, while UploadFile and Delete are async and need one.
 */
using GarroVia.Core.Common;
using System;
using System.Threading.Tasks;

namespace GarroVia.Core.Services.APIServices.Interfaces
{
    public interface IAttachmentService
    {
        string GetFileUrl(Guid locationId, string fileName);
        Task<ResponseObject<string>> UploadFile(byte[] content, string filename, Guid locationId, string token);
        Task<ResponseObject<string>> Delete(Guid locationId, string fileName, string token);

    }
}
