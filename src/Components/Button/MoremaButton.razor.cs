/*
 * Button component code-behind that, on each click, first records an Application Insights custom
 * event named by EventId and then forwards the mouse arguments to the parent's OnClickEvent
 * callback.
 */
using BlazorApplicationInsights.Interfaces;
using BlazorApplicationInsights.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
namespace Pelravel.Web.Morema.Client.Components.Button;

public partial class MoremaButton : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string ContextContent { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string EventId { get; set; } = null!;
    [Parameter, EditorRequired] public string Id { get; set; } = null!;
    [Parameter] public EventCallback OnClickEvent { get; set; }
    [Parameter] public string CssClass { get; set; } = string.Empty;
    [Parameter] public bool Disabled { get; set; }

    [Inject] private IApplicationInsights ApplicationInsights { get; set; } = null!;

    /// <summary>
    /// The telemetry call is awaited before the callback, so if TrackEvent throws, OnClickEvent is
    /// never invoked for that click.
    /// </summary>
    private async Task OnClick(MouseEventArgs args)
    {
        await ApplicationInsights.TrackEvent(new EventTelemetry
        {
            Name = EventId,
        });

        await OnClickEvent.InvokeAsync(args);
    }
}
