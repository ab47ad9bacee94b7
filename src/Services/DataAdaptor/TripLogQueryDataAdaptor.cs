/*
 * Reads pages of trip records for one resource from the web API and turns them into TripViewModel
 * rows for a Syncfusion data manager. ReadAsync builds a query string from the grid request with
 * CreateQuery and fetches a page of loosely typed ExpandoObject items. It normalises each field
 * through ParseValue and copies it by key name onto a TripResponse. The filled response is then
 * mapped to the view model, with GetValidPoint turning coordinates into NetTopologySuite points.
 * Besides what the base adaptor holds, the only state is the keyed HttpClient captured from the
 * constructor.
 */
namespace Pelravel.Web.Morema.Client.Services.DataAdaptor;
using Shared.Models;
using Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Pelravel.Services.MoremaWebApi.Client.Models;
using NetTopologySuite.Geometries;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;
using Point = NetTopologySuite.Geometries.Point;
using TripType = Pelravel.Web.Morema.Shared.Models.TripType;


public class TripLogQueryDataAdaptor([FromKeyedServices("morema-api")] HttpClient httpClient) : GenericQueryDataAdaptor(httpClient, "triplog")
{
    /// <summary>
    /// Keeps the keyed client for the direct GetFromJsonAsync call in ReadAsync.
    /// </summary>
    private HttpClient _httpClient = httpClient;

    public override async Task<object?> ReadAsync(DataManagerRequest dataManagerRequest, string? additionalParam = null)
    {
        // Params must carry a ResourceId entry, which becomes a path segment. CreateQuery also
        // repeats it, like every other non-null param, in the query string.
        var resourceId = dataManagerRequest.Params!["ResourceId"];
        var query = CreateQuery(dataManagerRequest);
        Page<ExpandoObject>? response;
        try
        {
            response = await _httpClient.GetFromJsonAsync<Page<ExpandoObject>>($"api/{_entity}/{resourceId}/query?{query}", JsonSerializerOptions);
        }
        catch (Exception ex)
        {
            // Any failure, whether transport, status or deserialisation, surfaces as an
            // HttpRequestException with the original error kept as the inner exception.
            throw new HttpRequestException("ReadAsync:No data was returned from API", ex);
        }

        var operations = new List<TripViewModel>();

        foreach (var item in response!.Items)
        {
            // Each page item is a dynamic object, so its fields are walked as key/value pairs and
            // matched by name. Keys with no matching case are ignored.
            var results = item.ToList();
            var model = new TripResponse();


            foreach (var pair in results)
            {
                // A null field keeps the model's default (null), which the view model maps below.
                if (pair.Value is null)
                    continue;

                var value = ParseValue(pair.Value);

                switch (pair.Key)
                {
                    case nameof(TripResponse.Id):
                        // A value that did not parse as a Guid falls back to Guid.Empty rather
                        // than failing.
                        model.Id = value as Guid? ?? Guid.Empty;
                        break;
                    case nameof(TripResponse.ResourceId):
                        model.ResourceId = value as Guid? ?? Guid.Empty;
                        break;
                    case nameof(TripResponse.TripId):
                        model.TripId = value as Guid? ?? Guid.Empty;
                        break;
                    case nameof(TripResponse.StartedAt):
                        // Only a value that ParseValue turned into a DateTime survives this cast;
                        // any other type throws InvalidCastException.
                        model.StartedAt = (DateTimeOffset)(DateTime)value!;
                        break;
                    case nameof(TripResponse.EndedAt):
                        model.EndedAt = (DateTime?)value;
                        break;
                    case nameof(TripResponse.Origin):
                        // The point arrives as JSON text with a coordinates array. Its first two
                        // numbers become X and Y, and a missing entry yields 0. For example,
                        // {"coordinates":[10.5,59.9]} gives X=10.5 and Y=59.9, while [10.5] gives
                        // Y=0.
                        if (value is string origin)
                        {
                            using JsonDocument doc = JsonDocument.Parse(origin);
                            JsonElement root = doc.RootElement;
                            JsonElement coordinates = root.GetProperty("coordinates");
                            var enumeratePairs = coordinates.EnumerateArray();
                            var x = enumeratePairs.MoveNext() ? enumeratePairs.Current.GetDouble() : 0;
                            var y = enumeratePairs.MoveNext() ? enumeratePairs.Current.GetDouble() : 0;
                            model.Origin = new Pelravel.Services.MoremaWebApi.Client.Models.Point() { X = x, Y = y };
                            continue;
                        }

                        throw new InvalidOperationException("The provided value is not a JSON string.");
                    case nameof(TripResponse.OriginAddress):
                        // The raw value is used instead of the parsed one, so an address or
                        // comment that looks like a number or date stays as text.
                        model.OriginAddress = pair.Value.ToString() ?? string.Empty;
                        break;
                    case nameof(TripResponse.Destination):
                        if (value is string destination)
                        {
                            using JsonDocument doc = JsonDocument.Parse(destination);
                            JsonElement root = doc.RootElement;
                            JsonElement coordinates = root.GetProperty("coordinates");
                            var enumeratePairs = coordinates.EnumerateArray();
                            var x = enumeratePairs.MoveNext() ? enumeratePairs.Current.GetDouble() : 0;
                            var y = enumeratePairs.MoveNext() ? enumeratePairs.Current.GetDouble() : 0;
                            model.Destination = new Pelravel.Services.MoremaWebApi.Client.Models.Point() { X = x, Y = y };
                            continue;
                        }

                        throw new InvalidOperationException("The provided value is not a JSON string.");
                    case nameof(TripResponse.DestinationAddress):
                        model.DestinationAddress = pair.Value.ToString() ?? string.Empty;
                        break;
                    case nameof(TripResponse.Length):
                        model.Length = value as double? ?? 0;
                        break;
                    // The key is matched against the view model's property name, not the
                    // response's, and the value is stored in EmissionCo2.
                    case nameof(TripViewModel.EmissionsCo2):
                        model.EmissionCo2 = value as double? ?? 0;
                        break;
                    case nameof(TripResponse.Comment):
                        model.Comment = pair.Value.ToString() ?? string.Empty;
                        break;
                    case nameof(TripResponse.TripType):
                        // Only the names Private and Commercial are accepted. Any other string
                        // throws NotImplementedException, and a non-string parsed value fails the
                        // cast.
                        model.TripType = (string)value switch
                        {
                            nameof(Pelravel.Services.MoremaWebApi.Client.Models.TripType.Private) => Pelravel.Services.MoremaWebApi.Client.Models.TripType.Private,
                            nameof(Pelravel.Services.MoremaWebApi.Client.Models.TripType.Commercial) => Pelravel.Services.MoremaWebApi.Client.Models.TripType.Commercial,
                            _ => throw new NotImplementedException()
                        };
                        break;
                    case nameof(TripResponse.Expenses):
                        if (value is string expenses)
                        {
                            using JsonDocument doc = JsonDocument.Parse(expenses);
                            // Uses the serializer's default options rather than the adaptor's
                            // JsonSerializerOptions, so property names must match
                            // case-sensitively. A non-string value leaves the list null, which
                            // later maps to an empty list.
                            model.Expenses = JsonSerializer.Deserialize<List<TripExpenseResponse>>(doc);
                            continue;
                        }
                        break;
                    case nameof(TripResponse.Attachments):
                        if (value is string attachments)
                        {
                            using JsonDocument doc = JsonDocument.Parse(attachments);
                            model.Attachments = JsonSerializer.Deserialize<List<TripAttachmentResponse>>(doc);
                            continue;
                        }
                        break;
                }
            }


            // Missing Guids become Guid.Empty, and missing dates become DateTime.MinValue. Taking
            // .DateTime keeps the clock time and drops the offset.
            var operation = new TripViewModel
            {
                    Id = model.Id.GetValueOrDefault(),
                    ResourceId = model.ResourceId.GetValueOrDefault(),
                    TripId = model.TripId ?? Guid.Empty,
                    StartedAt = model.StartedAt?.DateTime ?? DateTime.MinValue,
                    EndedAt = model.EndedAt?.DateTime ?? DateTime.MinValue,
                    Origin = GetValidPoint(model.Origin),
                    OriginAddress = model.OriginAddress,
                    Destination = GetValidPoint(model.Destination),
                    DestinationAddress = model.DestinationAddress,
                    Length = model.Length,
                    EmissionsCo2 = model.EmissionCo2,
                    Comment = model.Comment,
                    TripType = model.TripType switch
                    {
                        null => null,
                        Pelravel.Services.MoremaWebApi.Client.Models.TripType.Private => TripType.Private,
                        Pelravel.Services.MoremaWebApi.Client.Models.TripType.Commercial => TripType.Commercial,
                        _ => throw new InvalidCastException()
                    },
                    Attachments = model.Attachments is not null 
                        ? model.Attachments.Select(x => new TripAttachment { AttachmentId = x.AttachmentId ?? Guid.Empty, BlobId = x.BlobId ?? Guid.Empty }).ToList() 
                        : [],
                    Expenses =  model.Expenses is not null 
                        ? model.Expenses.Select(x => new TripExpense { Amount = x.Amount ?? 0, BlobIds = x.BlobIds?.Select(e => e!.Value).ToArray() ?? [], ExpenseId = x.ExpenseId ?? Guid.Empty, Title = x.Title }).ToList() 
                        : []
            };

            operations.Add(operation);
        }

        // When the grid asks for counts, it gets the server's TotalItems for paging; otherwise it
        // gets only the bare list of this page.
        return dataManagerRequest.RequiresCounts ? new DataResult { Result = operations, Count = response.TotalItems } : operations;
    }

    private static Point GetValidPoint(Pelravel.Services.MoremaWebApi.Client.Models.Point? point)
    {
        // Null, both-null and both-zero coordinates all map to an empty point. Mixed cases do not:
        // X=5 with Y=null gives Point(5,0), and X=0 with Y=null gives Point(0,0).
        if (point is null || (point is { X: null, Y: null } or {X: 0, Y: 0}))
        {
            return Point.Empty;
        }

        return new Point(point.X ?? 0, point.Y ?? 0);
    }

    /// <summary>
    /// Normalises a raw JSON field value by trying Guid, then double, then DateTime. The order
    /// decides the type: "12.5" also reads as a date, so numbers are tried first. Only values that
    /// match none of these are inspected further or returned as text. The caller skips null values.
    /// </summary>
    private static object ParseValue(object value)
    {
        if (Guid.TryParse(value.ToString(), out var guidResult))
            return guidResult;

        if (Double.TryParse(value.ToString(), CultureInfo.InvariantCulture, out var doubleResult))
            return doubleResult;

        if (DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, out var dateTimeResult))
            return dateTimeResult;

        if (value is JsonDocument json)
        {
            // Non-object JSON such as arrays or scalars is returned as its text. For an object, a
            // Point is tried first, and the TripType deserialisation runs only when that yields
            // null.
            if (json.RootElement.ValueKind != JsonValueKind.Object)
                return value.ToString() ?? string.Empty;

            var point = json.Deserialize<Point>();

            if (point is not null)
                return point;
            
            var tripType = json.Deserialize<Pelravel.Services.MoremaWebApi.Client.Models.TripType>();

            return tripType;
        }

        return value.ToString() ?? string.Empty;

    }

    private static string CreateQuery(DataManagerRequest dataManagerRequest)
    {
        var sb = new StringBuilder();
        // A Take of zero or less, as when the grid requests no page size, is sent as take=1.
        sb.Append($"take={(dataManagerRequest.Take > 0 ? dataManagerRequest.Take : 1)}");
        sb.Append($"&skip={dataManagerRequest.Skip.ToString(CultureInfo.InvariantCulture)}");

        if (dataManagerRequest.Sorted != null)
            foreach (var sort in dataManagerRequest.Sorted)
                sb.Append($"&sort={sort.Name} {sort.Direction}");

        if (dataManagerRequest.Search != null)
            foreach (var filter in dataManagerRequest.Search)
                sb.Append($"&search={filter.Fields?.Aggregate((a,b) => a + "," + b) ?? "*"} {filter.Operator} '{Uri.EscapeDataString(filter.Key)}'");

        if (dataManagerRequest.Select != null)
            sb.Append($"&select={dataManagerRequest.Select.Aggregate((a, b) => a + "," + b)}");

        if (dataManagerRequest.Params != null)
            foreach (var param in dataManagerRequest.Params)
                if (param.Value != null)
                    sb.Append($"&{param.Key}={param.Value}");

        return sb.ToString();
    }
}
