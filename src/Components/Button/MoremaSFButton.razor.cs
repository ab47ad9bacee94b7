/*
 * Button component code-behind that sends an Application Insights custom event named by EventId on
 * each click, then passes the mouse arguments to OnClickEvent; unlike MoremaButton it has no
 * Disabled parameter.
 */
using BlazorApplicationInsights.Interfaces;
using BlazorApplicationInsights.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Pelravel.Web.Morema.Client.Components.Button
{
    public partial class MoremaSFButton : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string ContextContent { get; set; } = string.Empty;
        [Parameter, EditorRequired] public string EventId { get; set; } = null!;
        [Parameter, EditorRequired] public string Id { get; set; } = null!;
        [Parameter] public EventCallback OnClickEvent { get; set; }
        [Parameter] public string CssClass { get; set; } = string.Empty;

        [Inject] private IApplicationInsights ApplicationInsights { get; set; } = null!;

        /// <summary>
        /// Telemetry is awaited first, so a failure in TrackEvent stops the parent's callback from
        /// running for that click.
        /// </summary>
        private async Task OnClick(MouseEventArgs args)
        {
            await ApplicationInsights.TrackEvent(new EventTelemetry()
            {
                Name = EventId,
            });

            await OnClickEvent.InvokeAsync(args);
        }
    }
}
