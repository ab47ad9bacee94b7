using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Text;
/// <summary>
/// Represents a custom component for rendering header text in Morema.
/// </summary>
public class MoremaHeaderText : ComponentBase
{
    /// <summary>
    /// Gets or sets the content of the component.
    /// </summary>
    /// <value>
    /// The child content of the component.
    /// </value>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// Renders the child content as header text.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Reuses MoremaText with its default text type, and wraps the content in a span with the
        // header class.
        builder.OpenComponent<MoremaText>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder =>
        {
            textBuilder.OpenElement(2, "span");
            textBuilder.AddAttribute(3, "class", "morema-header");
            // A null ChildContent renders an empty header span.
            textBuilder.AddContent(4, ChildContent);
            textBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
