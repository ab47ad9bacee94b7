using System.Net;
using System.Net.Http.Json;

namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Configuration;

/// <summary>
/// Reads configuration entries that need no signed-in user.
/// </summary>
public interface IAnonymousConfigurationService
{
    /// <summary>
    /// The entry <paramref name="key"/> of <paramref name="category"/> as key to value; the values
    /// are JsonElements, whose ToString gives a string entry's text or an object entry's JSON.
    /// Empty when the entry is unknown.
    /// </summary>
    Task<Dictionary<string, object>> GetCategory(string category, string key);
}

public class AnonymousConfigurationService(HttpClient httpClient) : IAnonymousConfigurationService
{
    public async Task<Dictionary<string, object>> GetCategory(string category, string key)
    {
        using var response = await httpClient.GetAsync(ConfigurationApiRoutes.ForCategory(category, key));
        if (response.StatusCode == HttpStatusCode.NotFound)
            return [];

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<Dictionary<string, object>>() ?? [];
    }
}
