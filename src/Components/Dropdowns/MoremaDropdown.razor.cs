using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.DropDowns;

namespace Pelravel.Web.Morema.Client.Components.Dropdowns
{
    /// <summary>
    /// Dropdown over key/value pairs. The key is shown as text, and the whole pair is both item and
    /// value.
    /// </summary>
    public class MoremaDropdown<T> : ComponentBase
    {
        /// <summary>
        /// List of key value pairs to be used as data source for the dropdown.
        /// </summary>
        [Parameter, EditorRequired] public List<KeyValuePair<string, T>> DataSource { get; set; }

        /// <summary>
        /// Initial value for the dropdown.
        /// </summary>
        [Parameter] public KeyValuePair<string, T>? InitialValue { get; set; }

        /// <summary>
        /// Placeholder text for the dropdown.
        /// </summary>
        [Parameter, EditorRequired] public string PlaceholderText { get; set; }

        /// <summary>
        /// Callback to be executed when the dropdown value changes.
        /// </summary>
        [Parameter] public EventCallback<KeyValuePair<string, T>> OnValueChangedCallback { get; set; }

        /// <summary>
        /// Reference to the SfDropDownList component.
        /// </summary>
        SfDropDownList<KeyValuePair<string,T>, KeyValuePair<string, T>> DropdownList { get; set; } = new();

        /// <summary>
        /// Executes the code once the component is rendered.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // InitialValue is applied only after the first render, once the reference capture has
            // set DropdownList.
            if (firstRender)
            {
                // Set the initial value to the dropdown.
                if (InitialValue.HasValue)
                {
                    // It is set directly on the component, not passed as a parameter, so later
                    // changes to InitialValue are not applied.
                    DropdownList.Value = InitialValue.Value;
                }
            }
        }

        /// <summary>
        /// Method to be executed when the dropdown value changes.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private async Task OnValueChanged(KeyValuePair<string , T> value)
        {
            // Without a bound callback, a change has no effect here.
            if (OnValueChangedCallback.HasDelegate)
            {
                await OnValueChangedCallback.InvokeAsync(value);
            }
        }

        /// <summary>
        /// Renders the dropdown list with the key as text and the value as value.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Binding ValueChanged without Value leaves the selection held inside SfDropDownList.
            builder.OpenComponent<SfDropDownList<KeyValuePair<string, T>, KeyValuePair<string, T>>>(0);
            builder.AddComponentParameter(1, "ValueChanged", EventCallback.Factory.Create<KeyValuePair<string, T>>(this, OnValueChanged));
            builder.AddComponentParameter(2, "Placeholder", PlaceholderText);
            builder.AddComponentParameter(3, "DataSource", DataSource);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DropDownListFieldSettings>(5);
                content.AddComponentParameter(6, "Value", "Value");
                content.AddComponentParameter(7, "Text", "Key");
                content.CloseComponent();
            }));
            // Replaces the placeholder instance created at declaration with the rendered one.
            builder.AddComponentReferenceCapture(8, reference => DropdownList = (SfDropDownList<KeyValuePair<string, T>, KeyValuePair<string, T>>)reference);
            builder.CloseComponent();
        }
    }
}
