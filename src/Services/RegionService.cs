/*
 * Loads the list of municipalities from a static JSON file served under the app's base URI. Any
 * failure or a null body yields an empty list, so callers never see an exception from the fetch or
 * the parse.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using AutoInterfaceAttributes;
using Microsoft.AspNetCore.Components;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Services;

[AutoInterface]
public class RegionService : IRegionService
{
    private HttpClient _httpClient;

    private NavigationManager _navigationManager;


    public RegionService(HttpClient HttpClient, NavigationManager NavigationManager)
    {
        _httpClient = HttpClient;
        _navigationManager = NavigationManager;
    }


    public async Task<List<Municipal>> GetMunicipals()
    {
        var municipals = new List<Municipal>();
        try
        {
            var municipalsJson = await _httpClient.GetFromJsonAsync<List<Municipal>>(_navigationManager.BaseUri + "media/Municipals.json");
            municipals = municipalsJson ?? new List<Municipal>();
        }
        catch
        {
            municipals =  new List<Municipal>();
        }
      
        // The list is already computed; Task.FromResult only wraps it.
        return await Task.FromResult(municipals);
    }
}
