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

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "id", "map-zoom-in");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "btn btn-light");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeZoom(ZoomActions.Increase)));
        builder.AddContent(8, "+");
        builder.CloseElement();

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "id", "map-zoom-out");
        builder.AddAttribute(11, "type", "button");
        builder.AddAttribute(12, "class", "btn btn-light");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeZoom(ZoomActions.Decrease)));
        builder.AddContent(14, "\u2212");
        builder.CloseElement();

        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "id", "map-zoom-reset");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "btn btn-light");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeZoom(ZoomActions.Reset)));
        builder.AddContent(20, "\u2302");
        builder.CloseElement();

        builder.CloseElement();
    }
}
