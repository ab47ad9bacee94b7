// Stand-in for the BlazorApplicationInsights package (IApplicationInsights, EventTelemetry,
// ApplicationInsightsInit, AddBlazorApplicationInsights): every call is written to the log.
using BlazorApplicationInsights.Interfaces;
using BlazorApplicationInsights.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BlazorApplicationInsights.Models
{
    /// <summary>
    /// A named custom event with optional properties.
    /// </summary>
    public class EventTelemetry
    {
        public string Name { get; set; } = string.Empty;
        public Dictionary<string, object?>? Properties { get; set; }
    }
}

namespace BlazorApplicationInsights.Interfaces
{
    /// <summary>
    /// The telemetry calls the client makes.
    /// </summary>
    public interface IApplicationInsights
    {
        Task TrackEvent(EventTelemetry @event);
        Task SetAuthenticatedUserContext(string authenticatedUserId, string? accountId = null, bool storeInCookie = false);
        Task ClearAuthenticatedUserContext();
    }
}

namespace BlazorApplicationInsights
{
    /// <summary>
    /// Writes each telemetry call to the log, tagged with the signed-in user context.
    /// </summary>
    public class ApplicationInsights(ILogger<ApplicationInsights> logger) : IApplicationInsights
    {
        private string? _userId;
        private string? _accountId;

        public Task TrackEvent(EventTelemetry @event)
        {
            var properties = string.Join(", ", (@event.Properties ?? []).Select(p => $"{p.Key}={p.Value}"));
            logger.LogInformation("Telemetry event {Name} [{Properties}] user {UserId} account {AccountId}",
                @event.Name, properties, _userId, _accountId);
            return Task.CompletedTask;
        }

        public Task SetAuthenticatedUserContext(string authenticatedUserId, string? accountId = null, bool storeInCookie = false)
        {
            _userId = authenticatedUserId;
            _accountId = accountId;
            logger.LogInformation("Telemetry user context set: user {UserId} account {AccountId}", _userId, _accountId);
            return Task.CompletedTask;
        }

        public Task ClearAuthenticatedUserContext()
        {
            logger.LogInformation("Telemetry user context cleared: user {UserId}", _userId);
            _userId = null;
            _accountId = null;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Initializer component; it renders nothing and logs that telemetry started.
    /// </summary>
    public class ApplicationInsightsInit : ComponentBase
    {
        [Parameter] public bool IsWasmStandalone { get; set; }
        [Inject] private ILogger<ApplicationInsightsInit> Logger { get; set; } = default!;

        protected override void OnInitialized()
        {
            Logger.LogInformation("Telemetry initialized (standalone WebAssembly: {IsWasmStandalone})", IsWasmStandalone);
        }
    }

    public static class ApplicationInsightsServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazorApplicationInsights(this IServiceCollection services)
        {
            return services.AddSingleton<IApplicationInsights, ApplicationInsights>();
        }
    }
}
