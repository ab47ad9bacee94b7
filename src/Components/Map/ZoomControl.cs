/*
 * Renders a vertical group of three buttons (zoom in, zoom out, reset). Each click hands the
 * matching ZoomActions value to the parent through OnZoomChanged, and the parent does the zooming
 * itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Pelravel.Web.Morema.Client.Components.Map;

/// <summary>
/// Zoom in, zoom out and reset buttons. Each reports its action to the parent and keeps no state.
/// </summary>
public class ZoomControl : ComponentBase
{
    [Parameter] public EventCallback<ZoomActions> OnZoomChanged { get; set; }

    private async Task ChangeZoom(ZoomActions action)
    {
        await OnZoomChanged.InvokeAsync(action);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "map-zoom-control");
        builder.AddAttribute(2, "class", "map-zoom-control btn-group-vertical shadow bg-body rounded");

        foreach (var (id, action, text) in new[]
                 {
                     ("map-zoom-in", ZoomActions.Increase, "+"),
                     ("map-zoom-out", ZoomActions.Decrease, "\u2212"),
                     ("map-zoom-reset", ZoomActions.Reset, "\u2302")
                 })
        {
            // Every pass of the loop reuses sequence numbers 3 to 8, which the render tree builder
            // allows inside loops, because the numbers must stay fixed literals for the diff to
            // match elements between renders.
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "id", id);
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "btn btn-light");
            // Each button's lambda captures its own action variable from the tuple, so each button
            // reports its own action. If no handler is bound to OnZoomChanged, InvokeAsync
            // completes without doing anything.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeZoom(action)));
            builder.AddContent(8, text);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
