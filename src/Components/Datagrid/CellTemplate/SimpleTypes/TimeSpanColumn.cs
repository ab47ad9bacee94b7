/*
 * Shows the property as a `TimeSpan` in "g" format, so 1h 2m 3s renders as 1:02:03; null leaves
 * the div empty.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.SimpleTypes;

public class TimeSpanColumn<TItem> : BaseColumn<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddContent(1, GetPropertyValue<TimeSpan?>()?.ToString("g"));
        __builder.CloseElement();
    }
}
