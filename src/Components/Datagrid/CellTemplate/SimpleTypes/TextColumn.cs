/*
 * Shows the property's string in an inner div placed inside an outer div. The inner div is left
 * out only when the value is null; an empty string still produces it.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.SimpleTypes;

public class TextColumn<TItem> : BaseColumn<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        string? propertyValue = GetPropertyValue<string?>();
        if (propertyValue != null)
        {
            __builder.OpenElement(1, "div");
            __builder.AddContent(2, propertyValue);
            __builder.CloseElement();
        }
       
        __builder.CloseElement();
    }
}
