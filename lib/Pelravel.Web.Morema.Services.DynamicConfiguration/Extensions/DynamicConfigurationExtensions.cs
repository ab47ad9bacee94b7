/*
 * Registers the client side of the dynamic configuration API in a WebAssembly host. There are two
 * services: an anonymous one on a plain HttpClient, and an authenticated one whose HttpClient
 * attaches the user's access token. The per-type user settings sit on top of the authenticated
 * service. All three are scoped. GetReadDefaultConfigurationService needs nothing from the
 * container, so it can be called before the host is built.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Configuration;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Pelravel.Web.Morema.Shared.Options;

namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Extensions;

public static class DynamicConfigurationExtensions
{
    /// <summary>
    /// Registers the configuration services for the API at <paramref name="baseAddress"/>. The
    /// authenticated one sends the user's token for the AuthenticationOptions.DefaultAccessScopes
    /// registered by then.
    /// </summary>
    public static WebAssemblyHostBuilder AddDynamicConfiguration(this WebAssemblyHostBuilder builder, string baseAddress)
    {
        builder.Services.AddScoped(_ => builder.GetReadDefaultConfigurationService(baseAddress));
        builder.Services.AddScoped<IAuthenticatedConfigurationService>(sp =>
        {
            // The handler attaches the token only to requests under the authorized URLs. Because
            // the handler is built by hand here, its InnerHandler must be set before the
            // HttpClient can send.
            var handler = new AuthorizationMessageHandler(
                sp.GetRequiredService<IAccessTokenProvider>(), sp.GetRequiredService<NavigationManager>())
            {
                InnerHandler = new HttpClientHandler()
            };
            // AuthenticationOptions is read when the service is first resolved, not when this
            // method runs. An empty or missing scope passes null scopes, so no scope is named for
            // the token request.
            var scope = sp.GetService<AuthenticationOptions>()?.DefaultAccessScopes;
            handler.ConfigureHandler(
                authorizedUrls: [baseAddress],
                scopes: string.IsNullOrEmpty(scope) ? null : [scope]);

            return new AuthenticatedConfigurationService(new HttpClient(handler) { BaseAddress = new Uri(baseAddress) });
        });
        // This is an open generic registration, giving one scoped instance per settings type T.
        // Within a scope, that instance's loaded Value and its save chain are shared.
        builder.Services.AddScoped(typeof(IDynamicUserSettings<>), typeof(DynamicUserSettings<>));

        return builder;
    }

    /// <summary>
    /// An anonymous configuration service that works before the host is built.
    /// </summary>
    public static IAnonymousConfigurationService GetReadDefaultConfigurationService(this WebAssemblyHostBuilder builder, string baseAddress) =>
        new AnonymousConfigurationService(new HttpClient { BaseAddress = new Uri(baseAddress) });
}
