/*
 * Wraps the trip log HTTP API for the client: each call builds an "api/triplog/..." path on the
 * keyed "morema-api" HttpClient and maps the JSON responses to view models with Mapster. All
 * requests share one JsonSerializerOptions, so NetTopologySuite geometries and enums are written
 * and read the same way everywhere. Read methods let HTTP and JSON errors escape and UpdateTrip
 * logs and rethrows. The expense and attachment methods catch every exception, log it and return
 * null. Those methods take the array the server sends back and either return it as a list or write
 * it onto the passed TripViewModel.
 */
using System.Net.Http.Json;
using System.Runtime.Serialization;
using System.Text.Json;
using AutoInterfaceAttributes;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Converters;
using Pelravel.Services.MoremaWebApi.Models.Requests;
using Pelravel.Services.MoremaWebApi.Models.Requests.TripLogs;
using Pelravel.Services.MoremaWebApi.Models.Responses;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;
using Page = Pelravel.Web.Morema.Shared.Models.Page<Pelravel.Web.Morema.Shared.ViewModels.TripViewModel>;

namespace Pelravel.Web.Morema.Client.Services;

[AutoInterface]
public class TripLogService : ITripLogService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Built once in the constructor and passed to every serialize and deserialize call below, so
    /// converter changes here affect every request and response.
    /// </summary>
    private readonly JsonSerializerOptions _options;
    private readonly ILogger<TripLogService> _logger;

    public TripLogService(
        [FromKeyedServices("morema-api")] HttpClient httpClient,
        ILogger<TripLogService> logger
    )
    {
        _httpClient = httpClient;
        
        // Web defaults read and write camelCase property names and match names case-insensitively
        // when reading.
        _options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        // Needed so Point fields and the route's point lists are read and written as GeoJSON
        // rather than as plain object graphs.
        _options.Converters.Add(new GeoJsonConverterFactory());
        // Enums travel as their names rather than as numbers, in both directions.
        _options.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
        _logger = logger;
    }
    
    public async Task<Page?> GetTripLogLatest(Guid resourceId, int? skip, int? take)
    {
        var now = DateTime.UtcNow;
        // The period covers the current UTC month, not the local one: in March, start is 1 March
        // 00:00:00.000 and end is 31 March 23:59:59.999, so the whole last day is inside.
        var monthStart = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        return await GetTripsOverTime(resourceId, 
            monthStart, 
            monthStart.AddMonths(1).AddMilliseconds(-1),
            skip, take);
    }

    public async Task<Page?> GetTripsOverTime(Guid resourceId, DateTime? startUtc, DateTime? endUtc, int? skip, int? take)
    {
        // skip is a page index, turned into an item offset: skip 2 with take 20 sends skip=40. If
        // skip or take is null the product is null and 0 is sent, and a null take or null dates
        // interpolate as empty values. The "O" format writes UTC dates with a trailing Z. The
        // query begins with "?", so the path becomes "api/triplog/?resourceId=...".
        var query = $"?resourceId={resourceId}&startUtc={startUtc:O}&endUtc={endUtc:O}&skip={(skip * take).GetValueOrDefault()}&take={take}";
        // GetFromJsonAsync throws on a non-success status, and that exception leaves this method
        // unhandled.
        var data = await _httpClient.GetFromJsonAsync<Pelravel.Web.Morema.Shared.Models.Page<TripResponse>>(
            $"api/triplog/{query}", _options);
        
        // A null body and a page with no items both end in the logged null below, so callers
        // cannot tell them apart.
        if (data is { Items.Count: > 0 })
        {
            return new Page()
            {
                Items = data.Items?.Select(x => x.Adapt<TripViewModel>()).ToList() ?? new List<TripViewModel>(),
                CurrentPage = data.CurrentPage,
                PageSize = data.PageSize,
                TotalItems = data.TotalItems
            };
        }
        
        _logger.LogInformation("No data returned from the API. Method: {Method}", nameof(GetTripsOverTime));
        return null;
    }

    public async Task<TripViewModel?> GetTrip(Guid resourceId, Guid tripId)
    {
        var query = $"{resourceId}/trip-entries/{tripId}";
        // No try block here: a failed status or bad JSON throws out to the caller.
        var data = await _httpClient.GetFromJsonAsync<TripResponse>(
            $"api/triplog/{query}", _options);

        return data.Adapt<TripViewModel>() ?? throw new InvalidOperationException("Data could not be mapped");
    }
    
    public async Task<List<List<Point>>> GetTripRoute(Guid resourceId, Guid tripId)
    {
        var query = $"{resourceId}/trip-entries/{tripId}/route";
        // The inner lists are returned as the server groups them, each point decoded by the
        // GeoJSON converter in _options.
        return await _httpClient.GetFromJsonAsync<List<List<Point>>>(
            $"api/triplog/{query}", _options);
    }

    public async Task UpdateTrip(TripViewModel trip)
    {
        // A null trip is only logged and the method returns normally. Failures after this point
        // are rethrown instead.
        if (trip == null)
        {
            _logger.LogError("No trip provided for update.");
            return;
        }
        
        try
        {
            // Null fields are replaced with explicit defaults: Point.Empty, 0, DateTime.MinValue
            // or an empty string. The request therefore carries those values, not nulls.
            var req = new TripUpdateRequest()
            {
                Comment = trip.Comment ?? string.Empty,
                Destination = trip.Destination ?? Point.Empty,
                Length = trip.Length ?? 0,
                Origin = trip.Origin ?? Point.Empty,
                DestinationAddress = trip.DestinationAddress ?? string.Empty,
                EmissionsCo2 = trip.EmissionsCo2 ?? 0,
                EndedAt = trip.EndedAt ?? DateTime.MinValue,
                OriginAddress = trip.OriginAddress ?? string.Empty,
                StartedAt = trip.StartedAt,
                TripType = trip.TripType switch
                {
                    Web.Morema.Shared.Models.TripType.Business => TripTypeUpdateRequest.Business,
                    Web.Morema.Shared.Models.TripType.Private => TripTypeUpdateRequest.Private,
                    _ => throw new InvalidDataException("TripType does not exist")
                }
            };
            
            var query = $"{trip.ResourceId}/trip-entries/{trip.Id}";
            
            var response = await _httpClient.PatchAsJsonAsync($"api/triplog/{query}", req, _options);
            // A failed status is logged and thrown on, so callers know the update did not happen.
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred: {Ex}", ex.Message);
            // A bare throw keeps the original stack trace while still logging here first.
            throw;
        }
    }

    public async Task<List<TripExpense>?> AddTripExpense(TripViewModel trip, List<FileResource>? newFileResources, double amount, string title)
    {
        try
        {
            var req = new TripExpenseCreateRequest
            {
                Title = title,
                Amount = amount,
                FileIds = newFileResources?.Select(x => x.FileResourceId).ToArray() ?? Array.Empty<Guid>(),
            };
            
            var query = $"{trip.ResourceId}/trip-entries/{trip.Id}/expenses";
            
            // The status code is not checked. An error body that is not a JSON array makes
            // Deserialize throw, and the catch turns that into null. A literal "null" body takes
            // the SerializationException path.
            var response = await _httpClient.PostAsJsonAsync($"api/triplog/{query}", req, _options);
            var json = await response.Content.ReadAsStringAsync();
            
            var expenses = JsonSerializer.Deserialize<TripExpenseResponse[]>(json, _options);

            if (expenses == null)
            {
                throw new SerializationException("An error occurred while deserializing the trip expenses.");
            }
            
            return expenses.Select(x => x.Adapt<TripExpense>()).ToList();
        }
        catch (Exception ex)
        {
            // Every failure, network, status-shaped or mapping, surfaces to callers only as a null
            // result.
            _logger.LogError(ex, "Error occured during update of trip-expense. Message: {Msg}", ex.Message);
            return null;
        }
    }

    public async Task<List<TripExpense>?> UpdateTripExpense(TripViewModel trip, List<FileResource>? newFileResources, double amount, string title, Guid expenseId)
    {
        try
        {
            Guid[]? fileIds = null;
            // The expense is looked up on the local view model, not fetched. If it is found, its
            // existing blob ids are merged with the new file ids. For example, existing [A,B] plus
            // new [B,C] gives [A,B,B,C], which Distinct below reduces to [A,B,C].
            var expense = trip.Expenses.FirstOrDefault(x => x.ExpenseId == expenseId);
            if (expense != null)
            {
                var foundFileIds = expense.BlobIds.ToList();
                if (newFileResources != null)
                {
                    foundFileIds.AddRange(newFileResources.Select(x => x.FileResourceId));
                }
                
                fileIds = foundFileIds.ToArray();
            } 
            
            // When the expense is not on the view model, this falls back to the new files alone, or
            // to an empty list, and the request then carries only the title and amount.
            if (fileIds is null or { Length: 0 })
            {
                fileIds = expense?.BlobIds ?? newFileResources?.Select(x => x.FileResourceId).ToArray() ?? Array.Empty<Guid>();
            }
            
            // Distinct keeps the first occurrence of each id, so existing ids stay ahead of new
            // ones.
            fileIds = fileIds.Distinct().ToArray();
            
            var req = new TripExpenseUpdateRequest
            {
                Title = title,
                Amount = amount,
                FileIds = fileIds,
                ExpenseId = expenseId,
            };

            var query = $"{trip.ResourceId}/trip-entries/{trip.Id}/expenses";
            
            // The expense to change is named by ExpenseId in the body, while the path addresses
            // the trip's expense collection.
            var response = await _httpClient.PatchAsJsonAsync($"api/triplog/{query}", req, _options);
            var json = await response.Content.ReadAsStringAsync();
            
            var expenses = JsonSerializer.Deserialize<TripExpenseResponse[]>(json, _options);

            if (expenses == null)
            {
                throw new SerializationException("An error occurred while deserializing the trip.");
            }
            
            return expenses.Select(x => x.Adapt<TripExpense>()).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occured during update of trip-expense. Message: {Msg}", ex.Message);
            return null;
        }
    }

    public async Task<TripViewModel?> RemoveTripExpense(TripViewModel trip, Guid expenseId)
    {
        try
        {
            var query = $"{trip.ResourceId}/trip-entries/{trip.Id}/expenses/{expenseId}";
            
            // The expense id is in the path and no body is sent. The reply is read as the trip's
            // expense array, as with add and update.
            var response = await _httpClient.DeleteAsync($"api/triplog/{query}");
            var json = await response.Content.ReadAsStringAsync();
            
            var expenses = JsonSerializer.Deserialize<TripExpenseResponse[]>(json, _options);

            if (expenses == null)
            {
                throw new SerializationException("An error occurred while deserializing the trip.");
            }

            // The passed view model is changed in place and also returned, so a caller holding
            // either reference sees the new expense list.
            trip.Expenses = expenses.Select(x => x.Adapt<TripExpense>()).ToList();
            
            return trip;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occured during update of trip-expense. Message: {Msg}", ex.Message);
            return null;
        }
    }
    
    
    public async Task<TripViewModel?> AddTripAttachments(TripViewModel trip, List<FileResource>? newFileResources, Guid? attachmentId)
    {
        try
        {
            // Guid.NewGuid runs once per file, so with no attachmentId each file gets its own new
            // id, while a given attachmentId is shared by all of them. A null file list throws
            // inside Select and the method returns null through the catch.
            var req = newFileResources.Select(x => new TripAttachmentUpdateRequest
            {
                AttachmentId = attachmentId ?? Guid.NewGuid(),
                FileId = x.FileResourceId,
            }).ToList();
        
            var query = $"{trip.ResourceId}/trip-entries/{trip.Id}/attachments";
            
            var response = await _httpClient.PostAsJsonAsync($"api/triplog/{query}", req, _options);
            var json = await response.Content.ReadAsStringAsync();
            
            var attachments = JsonSerializer.Deserialize<TripAttachmentResponse[]>(json, _options);

            if (attachments == null)
            {
                throw new SerializationException("An error occurred while deserializing the trip.");
            }

            // The server's array replaces the whole Attachments list on the passed trip rather
            // than being appended to it.
            trip.Attachments = attachments.Select(x => x.Adapt<TripAttachment>()).ToList();

            return trip;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occured during update of trip-attachment. Message: {Msg}", ex.Message);
            return null;
        }
    }

    public async Task<TripViewModel?> RemoveTripAttachment(TripViewModel? trip, Guid attachmentId)
    {
        try
        {
            // trip is declared nullable, but it is dereferenced here. A null trip throws, and the
            // catch turns that into a logged null result.
            var query = $"{trip.ResourceId}/trip-entries/{trip.Id}/attachments/{attachmentId}";
            
            var response = await _httpClient.DeleteAsync($"api/triplog/{query}");
            var json = await response.Content.ReadAsStringAsync();
            
            var attachments = JsonSerializer.Deserialize<TripAttachmentResponse[]>(json, _options);

            if (attachments == null)
            {
                throw new SerializationException("An error occurred while deserializing the trip.");
            }

            // As in AddTripAttachments, the remaining attachments overwrite the list on the same
            // object that is returned.
            trip.Attachments = attachments.Select(x => x.Adapt<TripAttachment>()).ToList();

            return trip;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occured during update of trip-attachment. Message: {Msg}", ex.Message);
            return null;
        }
    }
}
