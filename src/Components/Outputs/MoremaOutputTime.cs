/*
 * Displays only the 24-hour hours and minutes of an optional DateTime inside a MoremaText wrapper,
 * using FormatTimeOnlyDisplay.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Components.Text;
using Pelravel.Web.Morema.Client.Extensions;

namespace Pelravel.Web.Morema.Client.Components.Outputs;
public class MoremaOutputTime : ComponentBase
{
    [Parameter]
    public DateTime? Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MoremaText>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // Seconds are cut off, not rounded, so 14:07:59 shows as 14:07. A null Value leaves
            // the wrapper empty.
            __builder2.AddContent(2, Value?.FormatTimeOnlyDisplay());
        }));
        __builder.CloseComponent();
    }
}
