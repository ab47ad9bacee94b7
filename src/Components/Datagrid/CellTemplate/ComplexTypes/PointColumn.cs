/*
 * Shows a row's NetTopologySuite Point as a "Koordinater: X , Y" label, or leaves an empty div
 * when no point is read.
 */
using NetTopologySuite.Geometries;
using Syncfusion.Blazor.Grids;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes
{
    public class PointColumn<TItem> : BaseColumn<TItem>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            Point baseValue = GetPropertyValue<Point>(null);
            // Both null and Point.Empty skip the label. Otherwise a point at X 10.5, Y 59.9
            // renders "Koordinater: 10.5 , 59.9", with each number formatted by the current
            // culture.
            if (baseValue != null && baseValue != Point.Empty)
            {
                __builder.OpenElement(1, "div");
                __builder.OpenElement(2, "span");
                __builder.AddContent(3, "Koordinater: ");
                __builder.AddContent(4, baseValue.X);
                __builder.AddContent(5, " , ");
                __builder.AddContent(6, baseValue.Y);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
