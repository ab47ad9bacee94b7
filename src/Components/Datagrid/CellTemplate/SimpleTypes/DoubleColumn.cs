/*
 * Shows the property as `double?` text in a div; a missing or unconvertible value shows an empty
 * string.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.SimpleTypes;

public class DoubleColumn<TItem> : BaseColumn<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddContent(1, GetPropertyValue<double?>().ToString());
        __builder.CloseElement();
    }
}
