/*
 * Sends the browser to the map page as soon as it initializes, rendering inside the empty layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace Pelravel.Web.Morema.Client.Views.Layout;

[Layout(typeof(EmptyLayout))]
public class RedirectToMap : ComponentBase
{
    [Inject] NavigationManager Navigation { get; set; }

    protected override void OnInitialized()
    {
        Navigation.NavigateTo("/map");
    }
}
