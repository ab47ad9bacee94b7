using System.Net;
using System.Net.Http.Headers;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Pelravel.Web.Morema.Client.Components.Datagrid.GridColumnGenerator;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Client.Services.DataAdaptor;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Configuration;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using BlazorApplicationInsights;
using Syncfusion.Blazor;
using Xunit;

// LocalizationService keeps its texts in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Morema.Tests;

/// <summary>
/// Answers the client's HTTP calls in a test: "GET /api/..." (or the full address for another
/// host) goes to the answer function, whose string or bytes come back with 200, null with 404.
/// User settings PUT are kept in Saved and served back on GET. Every call is recorded.
/// </summary>
public sealed class FakeApi(Func<string, object?>? answer = null) : HttpMessageHandler
{
    private const string Settings = "/api/configuration/settings/";

    public List<(string Request, string? Body)> Calls { get; } = [];
    /// <summary>The addresses as sent, before unescaping.</summary>
    public List<Uri> Sent { get; } = [];
    public Dictionary<string, string> Saved { get; } = [];

    public HttpClient Client() => new(this, false) { BaseAddress = new Uri("http://localhost/") };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        // Answers arrive later, as over a network.
        await Task.Yield();
        var uri = request.RequestUri!;
        var key = $"{request.Method} {Uri.UnescapeDataString(uri.Host == "localhost" ? uri.PathAndQuery : uri.AbsoluteUri)}";
        var body = request.Content is null ? null : await request.Content.ReadAsStringAsync(token);
        lock (Calls) { Calls.Add((key, body)); Sent.Add(uri); }

        object? result;
        if (uri.AbsolutePath.StartsWith(Settings))
        {
            var type = uri.AbsolutePath[Settings.Length..];
            if (request.Method == HttpMethod.Put) Saved[type] = body!;
            result = request.Method == HttpMethod.Get ? Saved.GetValueOrDefault(type) : "";
        }
        else
        {
            result = answer?.Invoke(key);
        }

        return result switch
        {
            null => new HttpResponseMessage(HttpStatusCode.NotFound),
            byte[] bytes => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) },
            _ => new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(result.ToString()!) { Headers = { ContentType = new MediaTypeHeaderValue("application/json") } }
            },
        };
    }
}

public static class Client
{
    /// <summary>
    /// Registers the client's services as Program does, with every HttpClient over the fake API.
    /// </summary>
    public static FakeApi AddClient(this BunitContext context, Func<string, object?>? answer = null)
    {
        var api = new FakeApi(answer);
        var services = context.Services;
        services.AddLogging();
        services.AddMemoryCache();
        services.AddLocalization();
        services.AddScoped(_ => api.Client());
        services.AddKeyedScoped("morema-api", (_, _) => api.Client());
        services.AddScoped<IAuthenticatedConfigurationService>(_ => new AuthenticatedConfigurationService(api.Client()));
        services.AddScoped<IAnonymousConfigurationService>(_ => new AnonymousConfigurationService(api.Client()));
        services.AddBlazorApplicationInsights();
        services.AddScoped(typeof(IDynamicUserSettings<>), typeof(DynamicUserSettings<>));
        services.AddScoped<IRegionService, RegionService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<ISyncfusionStringLocalizer, LocalizationService>();
        services.AddScoped<IResourceService, ResourceService>();
        services.AddScoped<IMapService, MapService>();
        services.AddScoped<ITripLogService, TripLogService>();
        services.AddScoped<IFileService, FileService>();
        services.AddKeyedScoped<IDataGridColumnGenerator, VehicleColumnGridGenerator>("vehicle");
        services.AddKeyedScoped<IDataGridColumnGenerator, TripLogColumnGridGenerator>("triplog");
        services.AddScoped<VehicleQueryDataAdaptor>();
        services.AddKeyedScoped<DataAdaptor, VehicleQueryDataAdaptor>("vehicle");
        services.AddScoped<TripLogQueryDataAdaptor>();
        services.AddKeyedScoped<DataAdaptor, TripLogQueryDataAdaptor>("triplog");
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        return api;
    }

    /// <summary>
    /// Retries an assertion for up to ten seconds, for work that ends without a render (a save).
    /// </summary>
    public static async Task Eventually(Action assert)
    {
        for (var i = 0; ; i++)
        {
            try { assert(); return; }
            catch when (i < 500) { await Task.Delay(20); }
        }
    }

    public static T Get<T>(this BunitContext context) where T : notnull => context.Services.GetRequiredService<T>();
}
