namespace Pelravel.Web.Morema.Services.DynamicConfiguration;

/// <summary>
/// Routes of the dynamic configuration API, relative to the client's host. The client and the
/// stand-in server both use them.
/// </summary>
/// <remarks>
/// JSON shapes (System.Text.Json):
/// <list type="number">
/// <item>GET <see cref="Category"/> (anonymous): an object of entry key to value, e.g.
/// <c>{ "morema.web.default": { "Authority": "...", "ClientId": "...", "ValidateAuthority": true, "DefaultAccessScopes": "api://morema/.default" } }</c>,
/// <c>{ "morema.web.fileservice": { "FileServiceURI": "https://.../files/", "FileAccessScope": "..." } }</c>,
/// <c>{ "morema.web.logo": "media/logo.png" }</c>. Object values keep PascalCase names.
/// 404 when the entry is unknown.</item>
/// <item>GET <see cref="Localization"/> (bearer token): an object of prefixed key to text,
/// e.g. <c>{ "morema.web.save": "Save", "morema.web.menu.items.resource.text": "Resources" }</c>,
/// every key starting with "{prefix}."; culture is lower case ("en-gb", "da-dk").</item>
/// <item>GET <see cref="Settings"/> (bearer token): the signed-in user's settings of that type
/// (type name, e.g. "UserSettings") as a camelCase object, e.g. <c>{ "selectedLanguage": "en-GB" }</c>;
/// the server's defaults when none are saved (404 or an empty body: the client uses the type's own defaults).
/// PUT <see cref="Settings"/> (bearer token): the whole settings object in the same shape; the
/// server stores it for the user (claim "oid", else "sub") and answers 204.</item>
/// </list>
/// </remarks>
public static class ConfigurationApiRoutes
{
    /// <summary>Route prefix of the API.</summary>
    public const string Base = "api/configuration";

    /// <summary>Server route template of a category entry.</summary>
    public const string Category = Base + "/categories/{category}/{key}";

    /// <summary>Server route template of the localization per culture and key prefix.</summary>
    public const string Localization = Base + "/localization/{culture}/{prefix}";

    /// <summary>Server route template of the user's settings per settings type.</summary>
    public const string Settings = Base + "/settings/{settingsType}";

    public static string ForCategory(string category, string key) =>
        $"{Base}/categories/{Uri.EscapeDataString(category)}/{Uri.EscapeDataString(key)}";

    public static string ForLocalization(string culture, string prefix) =>
        $"{Base}/localization/{Uri.EscapeDataString(culture)}/{Uri.EscapeDataString(prefix)}";

    public static string ForSettings(string settingsType) =>
        $"{Base}/settings/{Uri.EscapeDataString(settingsType)}";
}
