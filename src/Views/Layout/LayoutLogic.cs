/*
 * Prepares per-user state: it loads the dynamic user settings, then applies their selected
 * language in three places. These are the localization service, the browser's culture store
 * through JS interop, and the app's default thread cultures. Layouts call Initialize and show
 * their content only after it returns true.
 */
using AutoInterfaceAttributes;
using Pelravel.Web.Morema.Client.Services;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;

namespace Pelravel.Web.Morema.Client.Views.Layout;

[AutoInterface]
public class LayoutLogic(ILogger<LayoutLogic> Logger, IServiceProvider ServiceProvider) : ILayoutLogic
{
    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Returns true once setup has run; later calls skip the work and return the stored flag.
    /// </summary>
    public async Task<bool> Initialize()
    {
        if (IsInitialized is false)
        {
            // Get culture from user settings
            var settings = ServiceProvider
                .GetRequiredService<IDynamicUserSettings<UserSettings>>();

            // Ensure dynamic configuration service for user settings is initialized
            await settings.PerformInitializationAsync();

            // Initiate custom cultrue functionality for user
            await SetLocalizationAsync(settings.Value.SelectedLanguage);

            IsInitialized = true;

            return IsInitialized;
        }

        return IsInitialized;
    }

    private async Task SetLocalizationAsync(string locale)
    {
        // Ensure that we have a locale value, if not we use 'en-gb'
        if (string.IsNullOrEmpty(locale))
        {
            // A null or empty setting falls back to this locale, and a warning is logged.
            locale = "en-gb";
            Logger.LogWarning("locale was not provided, culture is overwritten with {Locale}", locale);
        }

        await ServiceProvider.GetRequiredService<ILocalizationService>().UpdateAsync(locale.ToLowerInvariant());

        var js = ServiceProvider.GetRequiredService<IJSRuntime>();
        await js.InvokeVoidAsync("blazorCulture.set", locale.ToLowerInvariant());

        // The culture applied is the one read back from blazorCulture.get, not the local value, so
        // whatever the script stored decides the thread cultures.
        var cultureInfo = CultureInfo.GetCultureInfo(await js.InvokeAsync<string>("blazorCulture.get"));
        CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
        CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
    }
}
