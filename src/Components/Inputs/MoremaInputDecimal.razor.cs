using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Inputs;

namespace Pelravel.Web.Morema.Client.Components.Inputs;

/// <summary>
/// Blazor component for inputting decimal numbers with customizable events.
/// </summary>
public class MoremaInputDecimal : ComponentBase
{
    /// <summary>
    /// Gets or sets the decimal value of the current instance.
    /// </summary>
    public double Value { get; set; }

    /// <summary>
    /// Renders a numeric text box bound to <see cref="Value"/>.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Value is not a parameter, so the parent cannot set it; it lives only inside this
        // component and starts at zero.
        builder.OpenComponent<SfNumericTextBox<double>>(0);
        builder.AddComponentParameter(1, "Value", Value);
        // ValueChanged and ValueExpression together form the two-way binding that keeps Value in
        // step with the box.
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<double>(this, value => Value = value));
        builder.AddComponentParameter(3, "ValueExpression", (Expression<Func<double>>)(() => Value));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(eventsBuilder =>
        {
            eventsBuilder.OpenComponent<NumericTextBoxEvents<double>>(5);
            // ValueChange fires on commit, which also writes Value and forces a re-render.
            eventsBuilder.AddComponentParameter(6, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<double>>(this, OnChange));
            eventsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Handles the change event when the value of the numeric field changes.
    /// </summary>
    /// <param name="args">The change event arguments containing the new value.</param>
    public void OnChange(ChangeEventArgs<double> args)
    {
        Value = args.Value;
        this.StateHasChanged();
    }

    /// <summary>
    /// Gets or sets the callback that triggers when the textbox is rendered in the component.
    /// </summary>
    [Parameter]
    public EventCallback OnTextboxRendered { get; set; }

    /// <summary>
    /// Triggers the <see cref="OnTextboxRendered"/> callback after the component has been rendered for the first time.
    /// </summary>
    /// <param name="firstRender">Boolean value indicating whether it is the first render cycle for the component.</param>
    /// <returns>A task representing the asynchronous operation of the method.</returns>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render raises the callback, so parents learn once that the box exists.
        if (firstRender)
        {
            await OnTextboxRendered.InvokeAsync();
            // The parent may have set the value in that callback; render it into the box.
            StateHasChanged();
        }
    }
}
