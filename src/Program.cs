using BlazorApplicationInsights;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Pelravel.Web.Morema.Client.Components.Datagrid.GridColumnGenerator;
using Pelravel.Web.Morema.Client.Extensions;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Client.Services.DataAdaptor;
using Pelravel.Web.Morema.Client.Views.Layout;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Extensions;
using Pelravel.Web.Morema.Shared.Options;
using Syncfusion.Blazor;
using System.Net.Http.Headers;

namespace Pelravel.Web.Morema.Client;

/// <summary>
/// The main program class for the Blazor WebAssembly application.
/// This class serves as the entry point of the application.
/// </summary>
public static class Program
{
    /// <summary>
    /// The asynchronous main entry point of the Blazor WebAssembly application.
    /// Configures and builds the Blazor WebAssembly host.
    /// </summary>
    /// <param name="args">The command-line arguments supplied to the application.</param>
    public static async Task Main(string[] args)
    {
        // Creates the WebAssembly host; services must all be registered before Build is called at
        // the end, because the container is fixed once built.
        WebAssemblyHostBuilder builder = WebAssemblyHostBuilder.CreateDefault(args);

        // Add Root Components
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");

        // Memory Cache Injected for Syncfusion component caching purpose
        builder.Services.AddMemoryCache();

        // Custom services injected
        builder.Services.AddScoped<IRegionService, RegionService>();
        // The same LocalizationService type is registered for two interfaces, so each interface
        // resolves to its own scoped instance rather than one shared object.
        builder.Services.AddScoped<ILocalizationService, LocalizationService>();
        builder.Services.AddScoped<ISyncfusionStringLocalizer, LocalizationService>();
        builder.Services.AddScoped<IResourceService, ResourceService>();
        builder.Services.AddScoped<IMapService, MapService>();
        builder.Services.AddScoped<ITripLogService, TripLogService>();
        builder.Services.AddScoped<ILayoutLogic, LayoutLogic>();

        // DataAdaptorService
        builder.Services.AddKeyedScoped<IDataGridColumnGenerator, VehicleColumnGridGenerator>("vehicle");
        builder.Services.AddKeyedScoped<IDataGridColumnGenerator, TripLogColumnGridGenerator>("triplog");
        // The adaptor is registered both unkeyed and keyed by "vehicle", so callers may resolve it
        // either by type or by the key the column generator also uses.
        builder.Services.AddScoped<VehicleQueryDataAdaptor>();
        builder.Services.AddKeyedScoped<DataAdaptor, VehicleQueryDataAdaptor>("vehicle");
        builder.Services.AddScoped<TripLogQueryDataAdaptor>();
        builder.Services.AddKeyedScoped<DataAdaptor, TripLogQueryDataAdaptor>("triplog");

        // The host base address is the authorised URL and BaseAddress for the API client and is
        // also passed to the configuration and authentication setup below.
        string baseAddress = builder.HostEnvironment.BaseAddress;
        // Plain client for the host's own files (regions, map media).
        builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(baseAddress) });

        // Add Dynamic Configuration support using your dedicated U.A.I Dynamic Configuration API
        builder.AddDynamicConfiguration(baseAddress);

        // Injects/Configures Authentication and AuthorizationMessageHandler 
        await builder.AddAuthenticationFromConfigurationAsync(baseAddress);

        // Configures HttpClient using the AuthorizationMessageHandler
        builder.Services.AddKeyedScoped(
            "morema-api",
            (sp, key) =>
            {
                // The handler is resolved from the container per client creation; the InnerHandler
                // is set here because a delegating handler used directly with HttpClient needs a
                // terminal handler.
                var handler = sp.GetRequiredService<AuthorizationMessageHandler>();

                var authOptions = sp.GetRequiredService<AuthenticationOptions>();

                handler.InnerHandler = new HttpClientHandler();
                // Tokens are only attached to requests under the base address, using the
                // configured default scope; requests to other hosts go out without a token.
                handler.ConfigureHandler(
                    authorizedUrls: [baseAddress],
                    scopes: [authOptions.DefaultAccessScopes]);

                return new HttpClient(handler)
                {
                    BaseAddress = new Uri(baseAddress)
                };
            });

        // Step 1: Configure the FileServiceOptions with dynamic configuration
        var fileSettings = await builder.ConfigureFileServiceAsync(baseAddress);

        // Step 2: Configure the named HttpClient for the file upload service
        builder.Services.AddHttpClient<IFileService, FileService>("file-service",
            client =>
            {
                // FileServiceURI comes from settings loaded by the awaited call above, so it must
                // be available before this client is configured; new Uri throws on a null or
                // malformed value.
                client.BaseAddress = new Uri(fileSettings.FileServiceURI);
            })
            .AddHttpMessageHandler(sp =>
            {
                // Unlike the API client, no InnerHandler is set, because the HTTP client factory
                // chains this handler to its own primary handler.
                var handler = sp.GetRequiredService<AuthorizationMessageHandler>();
                // This handler authorises only the file service address with its own access scope,
                // separate from the API scope.
                handler.ConfigureHandler(
                    authorizedUrls: [fileSettings.FileServiceURI],
                    scopes: [fileSettings.FileAccessScope]);
                return handler;
            });

        // Retrieve Licence Keys from the configuration
        var configurationSection = builder.Configuration.GetSection("Keys");

        // Map Licence keys -> Keys class and inject to Blazor WebAssembly Application
        builder.Services.Configure<Keys>(configurationSection);

        // Configure Syncfusion components and theme
        builder.AddSyncfusion(configurationSection);

        // Inject Localization
        builder.Services.AddLocalization();

        // Add BlazorApplicationInsightService
        builder.Services.AddBlazorApplicationInsights();

        // Configure LogLevel of Blazor Application to Information Level
        builder.Logging.SetMinimumLevel(LogLevel.Information);

        // Configure all mapster mapping
        Configurations.Mapster.ConfigureTrip();

        // Build the application and run
        await builder.Build().RunAsync();
    }
}
