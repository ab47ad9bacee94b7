/*
 * Shows the property's date, converted to local time, in the current culture's short date format;
 * a null value leaves the div empty.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.SimpleTypes;

public class DateColumn<TItem> : BaseColumn<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddContent(1, GetPropertyValue<DateTime?>()?.ToLocalTime().ToShortDateString());
        __builder.CloseElement();
    }
}
