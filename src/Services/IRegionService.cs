/*
 * Contract that asynchronously returns a list of Municipal records.
 */
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Services
{
    public interface IRegionService
    {
        Task<List<Municipal>> GetMunicipals();
    }
}
