using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Inputs;

namespace Pelravel.Web.Morema.Client.Components.Inputs;

/// <summary>
/// Blazor component that represents a custom input text element.
/// </summary>
public class MoremaInputText : ComponentBase
{
    /// <summary>
    /// Gets or sets the placeholder text for the input element.
    /// </summary>
    /// <value>The placeholder text displayed inside the input element before the user enters a value.</value>
    /// <remarks>
    /// This parameter is required and must be set when using the MoremaInputText component.
    /// It is used to provide guidance or instructions to the user on what to enter in the input field.
    /// </remarks>
    [Parameter, EditorRequired]
    public string PlaceholderText { get; set; } = default!;

    /// <summary>
    /// Gets or sets the event callback that is invoked when the text box is rendered.
    /// </summary>
    /// <remarks>
    /// This property represents an EventCallback parameter that allows the component to take actions when the text box is rendered.
    /// You can bind a method to this property to execute custom logic when the text box is rendered.
    /// </remarks>
    [Parameter]
    public EventCallback OnTextboxRendered { get; set; }

    /// <summary>
    /// Gets or sets the text value.
    /// </summary>
    /// <value>The text value.</value>
    public string TextValue { get; set; } = default!;

    /// <summary>
    /// Renders a text box bound to <see cref="TextValue"/>.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // TextValue is not a parameter, so it starts unset and is only changed by typing in the
        // box.
        builder.OpenComponent<SfTextBox>(0);
        builder.AddComponentParameter(1, "Placeholder", PlaceholderText);
        builder.AddComponentParameter(2, "Value", TextValue);
        // The binding writes the typed text back into TextValue; parents read it through the
        // property.
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => TextValue = value));
        // ValueExpression points at TextValue so the text box can bind to it.
        builder.AddComponentParameter(4, "ValueExpression", (Expression<Func<string>>)(() => TextValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// Executes logic after the component has been rendered.
    /// </summary>
    /// <param name="firstRender">Specifies if the current render was the first render. Pass true if it is the first render, false otherwise.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The callback runs once, after the first render, when the text box is in the page.
        if (firstRender)
        {
            await OnTextboxRendered.InvokeAsync();
            // The parent may have set the value in that callback; render it into the box.
            StateHasChanged();
        }
    }
}
