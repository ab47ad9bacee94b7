using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Text;

/// <summary>
/// Represents a custom label component for Morema application.
/// </summary>
public class MoremaLabel : ComponentBase
{
    /// <summary>
    /// Gets or sets the label text.
    /// </summary>
    [Parameter, EditorRequired]
    public string LabelText { get; set; } = default!;

    /// <summary>
    /// Renders the label element.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The label has no for attribute, so it is not tied to any input.
        builder.OpenElement(0, "label");
        // The text is added as plain content, so markup in LabelText is shown as text.
        builder.AddContent(1, LabelText);
        builder.CloseElement();
    }
}
