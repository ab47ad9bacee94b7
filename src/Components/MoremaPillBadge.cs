/*
 * Shows the Value string inside a Syncfusion message box at Info severity. The text is passed as
 * the box's child content and is re-read on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Notifications;

namespace Pelravel.Web.Morema.Client.Components;
public class MoremaPillBadge : ComponentBase
{
    [Parameter]
    public string Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SfMessage>(0);
        __builder.AddComponentParameter(1, "Severity", MessageSeverity.Info);
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // A null Value renders no text, which leaves an empty info box.
            __builder2.AddContent(3, this.Value);
        }));
        __builder.CloseComponent();
    }
}
