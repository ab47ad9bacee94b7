/*
 * Shows the property as `bool?` text in a div; a missing value gives an empty string, so the div
 * is empty.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.SimpleTypes;

public class BoolColumn<TItem> : BaseColumn<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddContent(1, GetPropertyValue<bool?>().ToString());
        __builder.CloseElement();
    }
}
