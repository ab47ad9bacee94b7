/*
 * Shows a row's TripType as its enum name, or an empty div when the value read through
 * GetPropertyValue is null.
 */
using Pelravel.Web.Morema.Shared.Models;
using Syncfusion.Blazor.Grids;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes
{
    public class TripTypeColumn<TItem> : BaseColumn<TItem>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            TripType? baseValue = GetPropertyValue(default(TripType?));
            // ToString on the nullable gives the member name, or the number for a value with no
            // named member.
            if (baseValue != null)
            {
                __builder.OpenElement(1, "div");
                __builder.AddContent(2, baseValue.ToString());
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
