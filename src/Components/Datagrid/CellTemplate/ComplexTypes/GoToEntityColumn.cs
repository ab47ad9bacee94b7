/*
 * Renders a clickable icon in a grid cell that navigates to a route built from the EntitySet
 * parameter and a string read from the row through GetPropertyValue.
 */
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes
{
    public class GoToEntityColumn<TItem> : BaseColumn<TItem>
    {
        [Inject]
        public NavigationManager Navigation { get; set; }

        [Parameter]
        public string EntitySet { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<SfIcon>(0);
            __builder.AddComponentParameter(1, "Name", (IconName)197);
            __builder.AddComponentParameter(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.Navigate));
            __builder.CloseComponent();
        }
        private void Navigate()
        {
            // The read value becomes the last path segment: EntitySet "orders" with value "42"
            // navigates to "orders/42", and a null value leaves "orders/".
            var itemId = GetPropertyValue<string>(null);

            string navigationString = EntitySet + "/" + itemId;
            Navigation.NavigateTo(navigationString);
        }
    }
}
