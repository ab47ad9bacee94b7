using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Configuration;

/// <summary>
/// Reads and writes the signed-in user's configuration; the HttpClient carries the user's token.
/// </summary>
public interface IAuthenticatedConfigurationService
{
    /// <summary>
    /// Texts of <paramref name="culture"/> whose keys start with "<paramref name="prefix"/>.",
    /// keyed by the full key.
    /// </summary>
    Task<Dictionary<string, object>> GetUserLocalization(string culture, string prefix);

    /// <summary>
    /// The user's saved settings of type T, or null when there are none.
    /// </summary>
    Task<T?> GetUserSettings<T>() where T : class;

    Task SaveUserSettings<T>(T settings) where T : class;
}

public class AuthenticatedConfigurationService(HttpClient httpClient) : IAuthenticatedConfigurationService
{
    private static readonly JsonSerializerOptions SettingsJson = new(JsonSerializerDefaults.Web);

    public async Task<Dictionary<string, object>> GetUserLocalization(string culture, string prefix) =>
        await httpClient.GetFromJsonAsync<Dictionary<string, object>>(
            ConfigurationApiRoutes.ForLocalization(culture, prefix)) ?? [];

    public async Task<T?> GetUserSettings<T>() where T : class
    {
        using var response = await httpClient.GetAsync(ConfigurationApiRoutes.ForSettings(typeof(T).Name));
        if (response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.NoContent)
            return null;

        response.EnsureSuccessStatusCode();
        var json = await response.Content.ReadAsStringAsync();
        return string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<T>(json, SettingsJson);
    }

    public async Task SaveUserSettings<T>(T settings) where T : class
    {
        using var response = await httpClient.PutAsJsonAsync(
            ConfigurationApiRoutes.ForSettings(typeof(T).Name), settings, SettingsJson);
        response.EnsureSuccessStatusCode();
    }
}
