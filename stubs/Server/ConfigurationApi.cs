// Stand-in for the maker's dynamic configuration API: category entries, texts per culture and key
// prefix, and per-user settings with defaults, from the seed files in Data/; saved settings are
// kept in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Pelravel.Web.Morema.Services.DynamicConfiguration;

namespace Morema.Stubs.Server;

/// <summary>
/// The routes of <see cref="ConfigurationApiRoutes"/>.
/// </summary>
public static class ConfigurationApi
{
    private static readonly JsonObject Texts = Seed.Load("localization.json").AsObject();
    private static readonly JsonNode Defaults = Seed.Load("settings.json");
    private static readonly ConcurrentDictionary<string, JsonObject> SavedSettings = new();

    public static void MapConfigurationApi(this WebApplication app)
    {
        var categories = Seed.Load("categories.json");

        // "{origin}" in an entry stands for this server's address, as the browser reaches it.
        app.MapGet(ConfigurationApiRoutes.Category, (string category, string key, HttpRequest r) =>
            categories[category]?[key] is { } value
                ? Results.Json(new JsonObject { [key] = JsonNode.Parse(value.ToJsonString().Replace("{origin}", $"{r.Scheme}://{r.Host}")) })
                : Results.NotFound());

        app.MapGet(ConfigurationApiRoutes.Localization, (string culture, string prefix) =>
        {
            var index = CultureIndex(culture);
            return index < 0
                ? Results.NotFound()
                : Results.Json((Texts[prefix] as JsonObject ?? []).ToDictionary(p => $"{prefix}.{p.Key}", p => Text(p.Value, index)));
        }).RequireUser();

        app.MapGet(ConfigurationApiRoutes.Settings, (string settingsType, HttpRequest r) =>
            SavedSettings.TryGetValue($"{Authority.UserId(r)}/{settingsType}", out var saved) ? Results.Json(saved)
            : Defaults[settingsType] is { } value ? Results.Json(value)
            : Results.NotFound()).RequireUser();

        app.MapPut(ConfigurationApiRoutes.Settings, (string settingsType, JsonObject settings, HttpRequest r) =>
        {
            SavedSettings[$"{Authority.UserId(r)}/{settingsType}"] = settings;
            return Results.NoContent();
        }).RequireUser();
    }

    /// <summary>
    /// A text of the morema.web prefix in the user's saved language (UserSettings), for names the
    /// client shows as they come.
    /// </summary>
    public static string Text(HttpRequest r, string key)
    {
        var settings = SavedSettings.TryGetValue($"{Authority.UserId(r)}/UserSettings", out var saved) ? saved : Defaults["UserSettings"];
        var index = Math.Max(CultureIndex(settings?["selectedLanguage"]?.ToString() ?? ""), 0);
        return Texts["morema.web"]?[key] is { } value ? Text(value, index) : key;
    }

    private static int CultureIndex(string culture) =>
        Texts["cultures"]!.AsArray().Select(c => c!.ToString()).ToList().IndexOf(culture.ToLowerInvariant());

    // A text is either one string for every culture or an array with one per culture.
    private static string Text(JsonNode? value, int index) => (value is JsonArray a ? a[index] : value)?.ToString() ?? "";
}
