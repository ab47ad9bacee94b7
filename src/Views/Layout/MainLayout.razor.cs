/*
 * Layout for authenticated pages: it reads the user's authentication state, runs the shared layout
 * setup for signed-in users, and renders through AuthorizeView. Authorized users see a placeholder
 * text until setup finishes, then BaseShell around the page Body. Others get RedirectToLogin and a
 * message, and a short text shows while authorization is pending.
 */
using System.Security.Principal;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Pelravel.Web.Morema.Client.Views.Layout.Shells;

namespace Pelravel.Web.Morema.Client.Views.Layout;

public class MainLayout : LayoutComponentBase
{
    [Inject]
    public ILogger<MainLayout> Logger { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    private bool IsInitialized { get; set; } = false;

    [Inject]
    private ILayoutLogic LayoutLogic { get; set; }

    /// <summary>
    /// Anonymous users skip the setup, which leaves IsInitialized false; AuthorizeView sends them
    /// to the NotAuthorized branch, where the flag is not read.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authstate = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var identity = authstate.User.Identity;
        if (identity != null && identity.IsAuthenticated)
        {
            // When this method completes, Blazor renders again, so the Authorized branch switches
            // from the placeholder to the shell.
            IsInitialized = await LayoutLogic.Initialize();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // CascadingAuthenticationState supplies the authentication state that the AuthorizeView
        // inside it reads to choose between the Authorized, NotAuthorized and Authorizing
        // fragments.
        builder.OpenComponent<CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cascading =>
        {
            cascading.OpenComponent<AuthorizeView>(2);
            cascading.AddAttribute(3, "Authorized", new RenderFragment<AuthenticationState>(context => authorized =>
            {
                if (!IsInitialized)
                {
                    authorized.AddMarkupContent(4, "<p b-496dx6m6lh>Custmizing your expirence...</p>");
                    return;
                }

                authorized.OpenComponent<BaseShell>(5);
                authorized.AddAttribute(6, "ChildContent", (RenderFragment)(shell => shell.AddContent(7, Body)));
                authorized.CloseComponent();
            }));
            cascading.AddAttribute(8, "NotAuthorized", new RenderFragment<AuthenticationState>(context => notAuthorized =>
            {
                notAuthorized.OpenComponent<RedirectToLogin>(9);
                notAuthorized.CloseComponent();
                notAuthorized.AddMarkupContent(10, "\n            ");
                notAuthorized.AddMarkupContent(11, "<p b-496dx6m6lh>You are not authorized to view this page.</p>");
            }));
            cascading.AddAttribute(12, "Authorizing", (RenderFragment)(authorizing =>
                authorizing.AddMarkupContent(13, "<div b-496dx6m6lh>Authenticating</div>")));
            cascading.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
