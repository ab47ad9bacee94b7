/*
 * Shows the property converted to local time in the culture's "g" short date and time pattern; a
 * null value renders an empty div.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.SimpleTypes;

public class DateTimeColumn<TItem> : BaseColumn<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddContent(1, GetPropertyValue<DateTime?>()?.ToLocalTime().ToString("g"));
        __builder.CloseElement();
    }
}
