/*
 * Wraps the API's resource endpoints behind the keyed "morema-api" HttpClient and decodes
 * responses with one shared set of JSON options. GetResource, GetResourcePosition and
 * GetResourceTable log a failure and then throw when nothing was read. The model-list and category
 * lookups log and return empty results instead, while GetResourceMarkerFields rethrows. The full
 * model list is kept in the injected memory cache, so repeated calls reuse the first successful
 * download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using AutoInterfaceAttributes;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NetTopologySuite.IO.Converters;
using Pelravel.Common.Dataverse.Models.Resources;
using Pelravel.Services.MoremaWebApi.Models.Responses;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Services;

[AutoInterface]
public class ResourceService : IResourceService
{
    private HttpClient _httpClient;
    private readonly IMemoryCache _memoryCache;
    private readonly ILogger<ResourceService> _logger;
    private const string CATEGORY_RESOURCE_MODELS = "CategoryResourceModels";
    /// <summary>
    /// Created once in the static constructor and shared by all instances. Web defaults give
    /// camel-case, case-insensitive property names, the GeoJSON converter handles geometry values,
    /// and enums travel as their names.
    /// </summary>
    private static JsonSerializerOptions JsonSerializerOptions { get; }

    static ResourceService()
    {
        JsonSerializerOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        JsonSerializerOptions.Converters.Add(new GeoJsonConverterFactory());
        JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
    }

    /// <summary>
    /// Relative paths such as api/resources/{id} resolve against the base address of the HttpClient
    /// registered under this key.
    /// </summary>
    public ResourceService([FromKeyedServices("morema-api")] HttpClient HttpClient, IMemoryCache memoryCache,
        ILogger<ResourceService> logger)
    {
        _httpClient = HttpClient;
        _memoryCache = memoryCache;
        _logger = logger;
    }


    public async Task<ResourceView> GetResource(Guid id)
    {
        ResourceView? resource = null;
        try
        {
            resource = await _httpClient.GetFromJsonAsync<ResourceView>($"api/resources/{id}",
                JsonSerializerOptions);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "An error occurred while attempting to deserialize the data");
        }
        catch (HttpRequestException e)
        {
            _logger.LogError(e, "An error occurred while attempting to fetch resource");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred {Ex}", e.Message);
        }

        // Every caught failure, and also a JSON null body, ends here as InvalidDataException, so
        // callers get either a resource or that exception.
        return resource ?? throw new InvalidDataException("Resource not found");
    }

    public async Task<Page<ResourcePositionResponse>> GetResourcePosition(int page, int pageSize)
    {
        // Only HTTP and JSON errors are caught, and those become InvalidOperationException below.
        // Other exceptions, such as a cancelled request, propagate unchanged.
        Page<ResourcePositionResponse>? positions = null;
        try
        {
            positions =
                await _httpClient.GetFromJsonAsync<Page<ResourcePositionResponse>>(
                    $"api/resources/with-positions?page={page}&pageSize={pageSize}",
                    JsonSerializerOptions);
        }
        catch (HttpRequestException e)
        {
            _logger.LogError(e, "An error occurred while attempting to fetch resourcePositions");
        }
        catch (JsonException e)
        {
            _logger.LogError(e, "An error occurred while attempting to deserialize resourcePositions");
        }

        return positions ?? throw new InvalidOperationException("Resource positions not found");
    }

    public async Task<Page<ResourceTableResponse>> GetResourceTable(int page, int pageSize)
    {
        Page<ResourceTableResponse>? resources = null;
        try
        {
            resources = await _httpClient.GetFromJsonAsync<Page<ResourceTableResponse>>(
                $"api/resources/table?page={page}&pageSize={pageSize}",
                JsonSerializerOptions);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "An error occurred while attempting to deserialize the data");
        }
        catch (HttpRequestException e)
        {
            _logger.LogError(e, "An error occurred while attempting to fetch resourcetable");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred {Ex}", e.Message);
        }


        // Same rule as GetResource: a null table page, whether from a caught error or a null body,
        // becomes InvalidDataException.
        return resources ?? throw new InvalidDataException("ResourceTable could not be retrieved");
    }

    public async Task<List<Guid>> GetResourceMarkerFields()
    {
        try
        {
            // A JSON null body becomes an empty list; any exception is written to the console and
            // rethrown.
            return await _httpClient.GetFromJsonAsync<List<Guid>>("api/resources/marker/fields",
                       JsonSerializerOptions) ??
                   new List<Guid>();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    public async Task<ResourceMarkerInfoModel> GetResourceMarker(Guid id, string[] fieldModelKeys)
    {
        // The body is deserialized whatever the status code, and with the default web options
        // instead of the shared ones, so the GeoJSON and enum converters do not apply to it.
        // Mapster then copies the result into ResourceMarkerInfoModel by matching member names.
        var response = await (await _httpClient.PostAsJsonAsync($"api/resources/{id}/marker", fieldModelKeys,
            JsonSerializerOptions)).Content
            .ReadFromJsonAsync<ResourceMarkerResponse>();

        return response!.Adapt<ResourceMarkerInfoModel>();
    }

    public async Task<List<ResourceFieldModel>> GetResourceModelFields(
        string category, Guid[]? limitTo = null)
    {
        var result = new List<ResourceFieldModel>();
        try
        {
            // The category is appended to the path as given. A null body or any failure is logged,
            // and the empty list is returned.
            result =
                await _httpClient.GetFromJsonAsync<List<ResourceFieldModel>>("api/resources/models/" + category,
                    JsonSerializerOptions)
                ?? throw new InvalidOperationException();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to fetch Resource Models");
        }

        return result;
    }

    public async Task<List<ResourceModel>> GetResourceModels(Guid[]? limitTo = null)
    {
        var result = new List<ResourceModel>();
        // No expiry is set here, so the first successful download is reused for the cache's
        // lifetime. A failed download is not cached, so the next call tries again and an empty
        // list is returned meanwhile.
        if (_memoryCache.TryGetValue("resourceModels", out object? cached))
        {
            result = (List<ResourceModel>) cached!;
        }
        else
        {
            try
            {
                result =
                    await _httpClient.GetFromJsonAsync<List<ResourceModel>>("api/resources/models",
                        JsonSerializerOptions)
                    ?? throw new InvalidOperationException();
                _memoryCache.Set("resourceModels", result);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to fetch Resource Models");
            }
        }

        // A null or empty limitTo returns every model, and unfiltered callers get the cached list
        // object itself. Filtering builds a new list, leaving the cache untouched. Each Id is read
        // with .Value, so a model without an Id makes the filter throw.
        if (limitTo is not null && limitTo.Length > 0)
        {
            result = result.Where(c => limitTo.Contains(c.Id.Value)).ToList();
        }

        return result;
    }

    public async Task<string> GetResourceModelCategory(Guid guid)
    {
        var category = string.Empty;
        try
        {
            // The raw response text is returned as the category; on failure the empty string set
            // above is returned.
            category =
                await _httpClient.GetStringAsync($"api/resources/{guid}/model") ??
                throw new InvalidOperationException();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to fetch Resource Models");
        }

        return category;
    }
}
