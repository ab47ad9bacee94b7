/*
 * Displays an optional TimeSpan inside a MoremaText wrapper as a compact two-unit elapsed time,
 * using FormatElapsedTime.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Components.Text;
using Pelravel.Web.Morema.Client.Extensions;

namespace Pelravel.Web.Morema.Client.Components.Outputs;
public class MoremaOutputTimeDuration : ComponentBase
{
    [Parameter]
    public TimeSpan? Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MoremaText>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // A null Value falls back to the literal 0 min. A zero TimeSpan is not null, so it
            // formats through FormatElapsedTime as 0 min 0 s.
            __builder2.AddContent(2, Value?.FormatElapsedTime() ?? "0 min");
        }));
        __builder.CloseComponent();
    }
}
