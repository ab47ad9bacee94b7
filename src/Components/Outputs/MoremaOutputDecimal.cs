/*
 * Renders an optional number inside a span, rounded to SignificantDigits places or to the
 * DisplayFormats default.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Consts;

namespace Pelravel.Web.Morema.Client.Components.Outputs;
public class MoremaOutputDecimal : ComponentBase
{
    [Parameter]
    public double? Value { get; set; }
    [Parameter]
    public int? SignificantDigits { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        // The count is of decimal places, not significant figures. For example, 1234.567 with 2
        // shows 1234.57, and a null Value shows 0.
        builder.AddContent(1, Math.Round(Value.GetValueOrDefault(), SignificantDigits.GetValueOrDefault(DisplayFormats.SignificantDigits)));
        builder.CloseElement();
    }
}
