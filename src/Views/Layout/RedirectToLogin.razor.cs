using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace Pelravel.Web.Morema.Client.Views.Layout;

[Layout(typeof(EmptyLayout))]
public class RedirectToLogin : ComponentBase
{
    [Inject] NavigationManager Navigation { get; set; }

    protected override void OnInitialized()
    {
        // NotifyToLogin sends the browser to the given login path, carrying the current page as
        // the place to return to. The layouts also render during the authentication pages'
        // own authorizing state, when a redirect would break the sign-in under way.
        if (!Navigation.ToBaseRelativePath(Navigation.Uri).StartsWith("authentication/"))
            Navigation.NavigateToLogin("authentication/login");
    }
}
