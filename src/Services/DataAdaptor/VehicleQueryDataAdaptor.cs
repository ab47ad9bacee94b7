/*
 * Queries the API's resources endpoint for a Syncfusion data manager through the keyed morema-api
 * HttpClient. Before querying, it drops any StartedAt or EndedAt search whose key is not a usable
 * date. The remaining request is turned into a query string by CreateQuery. The response is a page
 * of dynamic objects, returned as plain items, or as a DataResult carrying the total when the
 * caller asks for counts.
 */
using Microsoft.Extensions.DependencyInjection;
using Pelravel.Web.Morema.Shared.Models;
using Syncfusion.Blazor.Data;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Globalization;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Pelravel.Web.Morema.Client.Services.DataAdaptor;

/// <summary>
/// The adapter used to query resources.
/// </summary>
public class VehicleQueryDataAdaptor([FromKeyedServices("morema-api")] HttpClient httpClient) : GenericQueryDataAdaptor(httpClient, "resources")
{
    /// <summary>
    /// Loads the resource data when binding with Remote data.
    /// </summary>
    public override async Task<object> ReadAsync(DataManagerRequest dataManagerRequest, [AllowNull] string additionalParam = null)
    {
        if (dataManagerRequest.Search != null && dataManagerRequest.Search.Count > 0)
        {
            var dateTimeFilters = dataManagerRequest.Search
                .Where(x => x.Fields.Contains("StartedAt") || x.Fields.Contains("EndedAt"))
                .ToList();

            if (dateTimeFilters != null && dateTimeFilters.Count > 0)
            {
                foreach (var filter in dateTimeFilters)
                {
                    // A date search is kept only if its key parses with the invariant culture to a
                    // date later than DateTime.MinValue. For example, a key such as abc, or
                    // 01/01/0001, is removed.
                    if (DateTime.TryParse(filter.Key, CultureInfo.InvariantCulture, out var date))
                    {
                        if (date != default && date != DateTime.MinValue)
                            continue;
                    }
                    // Removing from Search during the loop works because the loop walks the
                    // separate list built above, not Search itself.
                    dataManagerRequest.Search.Remove(filter);
                }
            }
        }

        var query = CreateQuery(dataManagerRequest);
        var data = await _httpClient.GetFromJsonAsync<Page<ExpandoObject>>($"api/{_entity}/query?{query}", JsonSerializerOptions);

        if (!dataManagerRequest.RequiresCounts)
            return data.Items;

        return new DataResult
        {
            Result = data.Items,
            Count = data.TotalItems
        };
    }
}
