/*
 * Shows a row's Guid, read through GetPropertyValue with default(Guid) as the argument, as text
 * inside nested div and span elements; Guid.ToString gives the hyphenated 36-character form.
 */
using Syncfusion.Blazor.Grids;
using System;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes
{
    public class GuidColumn<TItem> : BaseColumn<TItem>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            Guid baseValue = GetPropertyValue(default(Guid));
            __builder.OpenElement(1, "div");
            __builder.OpenElement(2, "span");
            __builder.AddContent(3, baseValue.ToString());
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
