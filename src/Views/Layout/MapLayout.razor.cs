/*
 * Layout for map pages with the same flow as the main layout; only its output differs. It shows a
 * loading spinner while the shared layout setup runs, then MapShell around the page Body. It reads
 * the authentication state and runs LayoutLogic.Initialize only for authenticated users.
 * AuthorizeView then chooses between the shell, RedirectToLogin with a message, and an
 * authenticating text.
 */
using System.Security.Principal;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Pelravel.Web.Morema.Client.Views.Layout.Shells;

namespace Pelravel.Web.Morema.Client.Views.Layout;

public class MapLayout : LayoutComponentBase
{
    [Inject]
    public ILogger<MapLayout> Logger { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    private bool IsInitialized { get; set; } = false;

    [Inject]
    private ILayoutLogic LayoutLogic { get; set; }

    /// <summary>
    /// Only authenticated users run the setup; for others IsInitialized stays false, but
    /// AuthorizeView shows them the NotAuthorized branch instead.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authstate = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var identity = authstate.User.Identity;
        if (identity != null && identity.IsAuthenticated)
        {
            IsInitialized = await LayoutLogic.Initialize();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cascading =>
        {
            cascading.OpenComponent<AuthorizeView>(2);
            cascading.AddAttribute(3, "Authorized", new RenderFragment<AuthenticationState>(context => authorized =>
            {
                // Until setup has returned true, the spinner markup takes the place of MapShell;
                // the re-render that follows OnInitializedAsync swaps it out.
                if (!IsInitialized)
                {
                    authorized.AddMarkupContent(4, "<svg class=\"loading-progress\" b-w5r9u4gfm7><circle r=\"40%\" cx=\"50%\" cy=\"50%\" b-w5r9u4gfm7></circle>\n                    <circle r=\"40%\" cx=\"50%\" cy=\"50%\" b-w5r9u4gfm7></circle></svg>\n                <div class=\"loading-progress-text\" b-w5r9u4gfm7></div>");
                    return;
                }

                authorized.OpenComponent<MapShell>(5);
                authorized.AddAttribute(6, "ChildContent", (RenderFragment)(shell => shell.AddContent(7, Body)));
                authorized.CloseComponent();
            }));
            cascading.AddAttribute(8, "NotAuthorized", new RenderFragment<AuthenticationState>(context => notAuthorized =>
            {
                // RedirectToLogin starts the sign-in navigation in its OnInitialized; the text
                // below renders in the same fragment alongside it.
                notAuthorized.OpenComponent<RedirectToLogin>(9);
                notAuthorized.CloseComponent();
                notAuthorized.AddMarkupContent(10, "\n            ");
                notAuthorized.AddMarkupContent(11, "<p b-w5r9u4gfm7>You are not authorized to view this page.</p>");
            }));
            cascading.AddAttribute(12, "Authorizing", (RenderFragment)(authorizing =>
                authorizing.AddMarkupContent(13, "<div b-w5r9u4gfm7>Authenticating</div>")));
            cascading.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
