/*
 * Displays an optional DateTime inside a MoremaText wrapper, formatted by FormatDateTimeDisplay as
 * day/month/year with 24-hour hours and minutes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Components.Text;
using Pelravel.Web.Morema.Client.Extensions;

namespace Pelravel.Web.Morema.Client.Components.Outputs;
public class MoremaOutputDateTime : ComponentBase
{
    [Parameter]
    public DateTime? Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MoremaText>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // When Value is null, the null-conditional makes the whole content null, so the
            // wrapper renders empty instead of throwing.
            __builder2.AddContent(2, Value?.FormatDateTimeDisplay());
        }));
        __builder.CloseComponent();
    }
}
