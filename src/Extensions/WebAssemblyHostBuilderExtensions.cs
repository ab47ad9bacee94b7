/*
 * Startup helpers for the WebAssembly host. The two async methods each read the first entry of a
 * category from the dynamic configuration service at baseAddress, deserialise its JSON and
 * register the result as a singleton. The authentication method also sets up MSAL sign-in. Both
 * throw when the entry has no value and must be awaited before the host is built, or their
 * registrations do not take effect. AddSyncfusion registers the component library's license and
 * services.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Authentication.WebAssembly.Msal.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Extensions;
using Pelravel.Web.Morema.Shared.Options;
using Syncfusion.Blazor;
using Syncfusion.Licensing;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Pelravel.Web.Morema.Client.Extensions;

public static class WebAssemblyHostBuilderExtensions
{
    public static async Task AddAuthenticationFromConfigurationAsync(this WebAssemblyHostBuilder builder, string baseAddress)
    {
        var configuration = await builder.GetReadDefaultConfigurationService(baseAddress)
            .GetCategory("identification", "morema.web.default");

        var page = configuration.FirstOrDefault();

        var json = page.Value?.ToString();
        // A null value stops startup with InvalidOperationException instead of letting the app run
        // without sign-in settings.
        if (json is not null)
        {
            var authSettings = JsonSerializer.Deserialize<AuthenticationOptions>(json);

            // Deserialize yields null for a JSON null literal, and this line turns that case into
            // an ArgumentNullException.
            ArgumentNullException.ThrowIfNull(authSettings);

            builder.Services.AddSingleton(authSettings)
                .AddMsalAuthentication(options =>
                {
                    options.ProviderOptions.Authentication.Authority = authSettings?.Authority;
                    options.ProviderOptions.Authentication.ClientId = authSettings?.ClientId;
                    options.ProviderOptions.Authentication.ValidateAuthority = authSettings!.ValidateAuthority;
                    // Sign-in navigates the whole page to the identity provider instead of opening
                    // a popup.
                    options.ProviderOptions.LoginMode = "redirect";
                    // The single DefaultAccessScopes value becomes the only default access-token
                    // scope.
                    options.ProviderOptions.DefaultAccessTokenScopes = new List<string>([authSettings.DefaultAccessScopes]);
                });
        }
        else
            throw new InvalidOperationException($"Authentication settings is not retrieved properly: {json}");
    }

    public static async Task<FileServiceOptions> ConfigureFileServiceAsync(this WebAssemblyHostBuilder builder, string baseAddress)
    {
        var configuration = await builder.GetReadDefaultConfigurationService(baseAddress)
            .GetCategory("identification", "morema.web.fileservice");

        var page = configuration.FirstOrDefault();

        var json = page.Value?.ToString();
        if (json is not null)
        {
            var fileSettings = JsonSerializer.Deserialize<FileServiceOptions>(json);

            ArgumentNullException.ThrowIfNull(fileSettings, "FileSettings");

            builder.Services.AddSingleton(fileSettings);

            // The settings are also returned, so startup code can use them without resolving them
            // from the container.
            return fileSettings;
        }
        else
            throw new InvalidOperationException($"Authentication settings is not retrieved properly: {json}");
    }

    public static void AddSyncfusion(this WebAssemblyHostBuilder builder, IConfigurationSection keysSection)
    {
        // The license key is read from the SyncfusionLicense value of the given configuration
        // section.
        SyncfusionLicenseProvider.RegisterLicense(keysSection.GetValue<string>("SyncfusionLicense"));
        builder.Services.AddSyncfusionBlazor();
    }
}
