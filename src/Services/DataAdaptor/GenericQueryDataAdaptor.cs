/*
 * Fetches data for a Syncfusion data-bound component by turning its DataManagerRequest into a
 * query string and reading a page of dynamic items from api/{entity}/query over the injected
 * HttpClient. ReadAsync builds the string with CreateQuery and deserializes a Page<ExpandoObject>
 * using one static set of JSON options. It returns the bare items, or the items with their total
 * count when the request asks for counts.
 */
using System.Dynamic;
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using NetTopologySuite.IO.Converters;
using Pelravel.Web.Morema.Shared.Models;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;

namespace Pelravel.Web.Morema.Client.Services.DataAdaptor;

public class GenericQueryDataAdaptor : Syncfusion.Blazor.DataAdaptor
{
    protected readonly string _entity;
    protected readonly HttpClient _httpClient;

    static GenericQueryDataAdaptor()
    {
        // Built once and shared by every instance; web defaults plus GeoJSON geometry and enums
        // read and written as strings.
        JsonSerializerOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        JsonSerializerOptions.Converters.Add(new GeoJsonConverterFactory());
        JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
    }

    public GenericQueryDataAdaptor(HttpClient httpClient, string entity)
    {
        _httpClient = httpClient;
        _entity = entity;
    }

    protected static JsonSerializerOptions JsonSerializerOptions { get; }

    public override async Task<object> ReadAsync(
        DataManagerRequest dataManagerRequest,
        string additionalParam = null)
    {
        var dataSource = CreateQuery(dataManagerRequest);
        var page = await _httpClient.GetFromJsonAsync<Page<ExpandoObject>>(
            $"api/{_entity}/query?{dataSource}",
            JsonSerializerOptions);

        // Paging needs the total, so TotalItems is passed back as Count beside the current page.
        if (dataManagerRequest.RequiresCounts)
        {
            return new DataResult
            {
                Result = page.Items,
                Count = page.TotalItems
            };
        }

        return page.Items;
    }

    protected static string CreateQuery(DataManagerRequest dataManagerRequest)
    {
        var sb = new StringBuilder();

        // A Take of zero or less is sent as take=1, so Take=0 yields "take=1&skip=...".
        sb.Append(
            $"take={(dataManagerRequest.Take > 0 ? dataManagerRequest.Take.ToString() : 1)}");

        sb.Append($"&skip={dataManagerRequest.Skip.ToString(CultureInfo.InvariantCulture)}");

        if (dataManagerRequest.Sorted != null)
        {
            foreach (var sort in dataManagerRequest.Sorted)
            {
                // Each sort adds its own sort key with name and direction separated by a space,
                // e.g. two sorts give two &sort= parameters.
                sb.Append($"&sort={sort.Name} {sort.Direction}");
            }
        }

        if (dataManagerRequest.Search != null)
        {
            foreach (var search in dataManagerRequest.Search)
            {
                // With no field list the search targets "*"; the key is URL-encoded and wrapped in
                // single quotes.
                var fields = search.Fields?.Aggregate((a,b) => a + "," + b) ?? "*";
                sb.Append($"&search={fields} {search.Operator} '{Uri.EscapeDataString(search.Key)}'");
            }
        }

        if (dataManagerRequest.Select != null)
        {
            // Selected fields are comma-joined, so ["Id","Name"] becomes "select=Id,Name".
            sb.Append($"&select={dataManagerRequest.Select.Aggregate((a, b) => a + "," + b)}");
        }

        if (dataManagerRequest.Params == null) return sb.ToString();

        foreach (var @param in dataManagerRequest.Params)
        {
            // Extra parameters with null values are dropped; the rest are appended as given.
            if (param.Value != null)
                sb.Append($"&{param.Key}={param.Value}");
        }

        return sb.ToString();
    }
}
