/*
 * Read-only contract for resources: lookup by id, paged position and table listings, marker field
 * ids and marker info for chosen field keys, and resource models and their fields, optionally
 * limited to given Guids.
 */
using Pelravel.Common.Dataverse.Models.Resources;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Services
{
    public interface IResourceService
    {
        Task<ResourceView> GetResource(Guid id);
        Task<Page<ResourcePositionResponse>> GetResourcePosition(int page, int pageSize);
        Task<Page<ResourceTableResponse>> GetResourceTable(int page, int pageSize);
        Task<List<Guid>> GetResourceMarkerFields();
        Task<ResourceMarkerInfoModel> GetResourceMarker(Guid id, string[] fieldModelKeys);
        Task<List<ResourceFieldModel>> GetResourceModelFields(string category, Guid[]? limitTo = null);
        Task<List<ResourceModel>> GetResourceModels(Guid[]? limitTo = null);
        Task<string?> GetResourceModelCategory(Guid guid);
    }
}
