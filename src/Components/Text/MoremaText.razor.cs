using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Components.Text;

/// <summary>
/// Represents a custom text component for Morema application.
/// </summary>
public class MoremaText : ComponentBase
{
    /// <summary>
    /// Gets or sets the child content to be rendered within the component.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>
    /// Gets or sets the text type of the component.
    /// </summary>
    [Parameter]
    public TextType TextType { get; set; } = TextType.Default;

    /// <summary>
    /// Gets or sets the current text type class for styling purposes.
    /// </summary>
    private string currentTextTypeClass {  get; set; } = string.Empty;

    /// <summary>
    /// Renders the child content in a span styled by the text type.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The class is an empty string for Default and unknown types, which leaves the span
        // unstyled.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", currentTextTypeClass);
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Sets the class from the parameters.
    /// </summary>
    protected override void OnParametersSet()
    {
        // The class is worked out on every parameter change, so a new TextType restyles the span.
        this.currentTextTypeClass = GetTextType(TextType);
    }

    /// <summary>
    /// Returns the CSS class corresponding to the specified text type.
    /// </summary>
    /// <param name="textType">The text type.</param>
    /// <returns>The CSS class corresponding to the specified text type.</returns>
    private string GetTextType(TextType textType)
    {
        // Any value not listed falls back to no class rather than throwing.
        return textType switch
        {
            TextType.Default => string.Empty,
            TextType.Bold => "morema-bold",
            TextType.Italic => "morema-italic",
            _ => string.Empty,
        };
    }
}
