/*
 * Contract for files tied to a resource id: upload returns a Guid, removal returns a bool, and
 * lookup filters by file ids.
 */
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Services
{
    public interface IFileService
    {
        Task<Guid> UploadFile(Guid resourceId, Stream fileStream, string fileName);
        Task<bool> RemoveFile(Guid resourceId, Guid fileId);
        Task<List<FileResource>> GetFiles(Guid resourceId, List<Guid> fileIds);
    }
}
