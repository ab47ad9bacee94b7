/*
 * Renders one Syncfusion skeleton placeholder, a rectangle stretched to the full height of its
 * container, with no parameters of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Notifications;

namespace Pelravel.Web.Morema.Client.Components.Loaders;
public class MoremaSkeleton : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SfSkeleton>(0);
        __builder.AddComponentParameter(1, "Height", "100%");
        __builder.AddComponentParameter(2, "Shape", SkeletonType.Rectangle);
        __builder.CloseComponent();
    }
}
