using BlazorApplicationInsights.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Pelravel.Web.Morema.Client.Views.Layout;
using Pelravel.Web.Morema.Shared.Extensions;
using System.ComponentModel.DataAnnotations;

namespace Pelravel.Web.Morema.Client.Views.Pages;

/// <summary>
/// Represents the page for handling authentication actions such as login, logout, and account management.
/// Inherits from <see cref="ComponentBase"/> to support Blazor component functionality.
/// </summary>
[Layout(typeof(EmptyLayout))]
[Route("/authentication/{action}")]
public class Authentication : ComponentBase
{
    /// <summary>
    /// Gets or sets the authentication action to perform (e.g., login, logout, register, profile).
    /// </summary>
    [Parameter]
    public string? Action { get; set; }

    /// <summary>
    /// A cascading parameter to access the current user's authentication state.
    /// </summary>
    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationState { get; set; } = default!;

    /// <summary>
    /// Application Insights of Moder Utility & Asset Intelligence
    /// </summary>
    [Inject]
    private IApplicationInsights AppInsights { get; set; } = default!;

    /// <summary>
    /// Gets or sets the navigation manager used to redirect the user.
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Renders the remote authenticator view for the requested action.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // RemoteAuthenticatorView drives the MSAL flow for the action in the route, such as login,
        // login-callback or logout.
        builder.OpenComponent<RemoteAuthenticatorView>(0);
        builder.AddComponentParameter(1, "Action", Action);
        builder.AddComponentParameter(2, "OnLogInSucceeded", EventCallback.Factory.Create<RemoteAuthenticationState>(this, OnLogInSucceeded));
        builder.AddComponentParameter(3, "OnLogOutSucceeded", EventCallback.Factory.Create<RemoteAuthenticationState>(this, OnLogOutSucceeded));
        builder.CloseComponent();
    }

    /// <summary>
    /// Handles the successful execution of the 'OnLogInSucceeded' action by clearing any previously set authenticated user context 
    /// in Application Insights, and establishes the new authenticated user context using the retrieved user identity and account details associated with the signing operation
    /// </summary>
    public async Task OnLogInSucceeded()
    {
        // Awaited so the user claims reflect the newly completed sign-in before the telemetry
        // context is set.
        var result = await AuthenticationState;

        // GetUserId and GetAccountId read claims from the principal; their results are passed
        // unchanged to telemetry.
        var userId = result.User.GetUserId();
        var accountId = result.User.GetAccountId();

        // Every following telemetry item is tagged with these identifiers until logout clears
        // them.
        await AppInsights.SetAuthenticatedUserContext(userId, accountId);
    }

    /// <summary>
    /// Handles the 'OnLogOutSucceeded' event, clearing authenticated user context from Application Insights and redirecting the user 
    /// to the home page after a successful sign-out operation.
    /// </summary>
    public async Task OnLogOutSucceeded()
    {
        // Cleared first so no telemetry after sign-out is attributed to the previous user.
        await AppInsights.ClearAuthenticatedUserContext();

        // A client-side navigation without a reload; the root route then forwards to the map page.
        NavigationManager.NavigateTo("/", forceLoad: false, replace: false);
    }
}
