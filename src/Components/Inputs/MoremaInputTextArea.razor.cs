using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Inputs;

namespace Pelravel.Web.Morema.Client.Components.Inputs;

/// <summary>
/// Represents a custom input textarea component for Morema application.
/// </summary>
public class MoremaInputTextArea : ComponentBase
{
    /// <summary>
    /// Gets or sets the value for the Morema input text area component.
    /// </summary>
    [Parameter]
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// Renders a full-width text area bound to <see cref="Value"/>.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The text area fills its container and its label floats up once it has a value or focus.
        builder.OpenComponent<SfTextArea>(0);
        builder.AddComponentParameter(1, "Width", "100%");
        builder.AddComponentParameter(2, "FloatLabelType", FloatLabelType.Auto);
        // The placeholder is fixed and not localized.
        builder.AddComponentParameter(3, "Placeholder", "Enter your comments");
        builder.AddComponentParameter(4, "Value", Value);
        // Typing overwrites Value locally; with no ValueChanged parameter, the parent is not told
        // of the edit.
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Value = value));
        builder.AddComponentParameter(6, "ValueExpression", (Expression<Func<string>>)(() => Value));
        builder.CloseComponent();
    }
}
