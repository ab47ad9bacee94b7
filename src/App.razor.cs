/*
 * Builds the root render tree by hand. A cascade of authentication state wraps both the
 * Application Insights initializer and the router, so every routed page and the not-authorized
 * content can read the current user. A matched route renders its page through an
 * authorization-aware view inside MainLayout, followed by a focus helper. An unmatched address
 * gets a "Not found" title and an alert in the same layout.
 */
using System.Reflection;
using BlazorApplicationInsights;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Pelravel.Web.Morema.Client.Views.Layout;

namespace Pelravel.Web.Morema.Client;

/// <summary>
/// Represents the root component of the application, responsible for routing and displaying the appropriate pages or not found content.
/// </summary>
public class App : ComponentBase
{
    /// <summary>
    /// Renders the authentication state cascade, the Application Insights initializer and the router.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Opened outermost so AuthorizeRouteView and its NotAuthorized context receive the
        // authentication state.
        builder.OpenComponent<CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ApplicationInsightsInit>(2);
            content.AddComponentParameter(3, "IsWasmStandalone", true);
            content.CloseComponent();

            content.OpenComponent<Router>(5);
            // The router discovers routable components in this assembly, such as Home at "/" and
            // Authentication at "/authentication/{action}".
            content.AddComponentParameter(6, "AppAssembly", typeof(App).Assembly);
            content.AddAttribute(7, "Found", (RenderFragment<RouteData>)(routeData => found =>
            {
                found.OpenComponent<AuthorizeRouteView>(8);
                found.AddComponentParameter(9, "RouteData", routeData);
                found.AddComponentParameter(10, "DefaultLayout", typeof(MainLayout));
                found.AddAttribute(11, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                {
                    // A missing or unauthenticated identity goes to RedirectToLogin, while a
                    // signed-in user who lacks permission sees the alert instead. The early return
                    // keeps the two from rendering together.
                    if (context.User.Identity?.IsAuthenticated != true)
                    {
                        notAuthorized.OpenComponent<RedirectToLogin>(12);
                        notAuthorized.CloseComponent();
                        return;
                    }

                    notAuthorized.AddMarkupContent(13, "<p role=\"alert\">You are not authorized to access this resource.</p>");
                }));
                found.CloseComponent();

                found.OpenComponent<FocusOnNavigate>(15);
                found.AddComponentParameter(16, "RouteData", routeData);
                // After each navigation, focus moves to the new page's first h1 element.
                found.AddComponentParameter(17, "Selector", "h1");
                found.CloseComponent();
            }));
            content.AddAttribute(18, "NotFound", (RenderFragment)(notFound =>
            {
                notFound.OpenComponent<PageTitle>(19);
                notFound.AddAttribute(20, "ChildContent", (RenderFragment)(title => title.AddContent(21, "Not found")));
                notFound.CloseComponent();

                // No route data exists here to supply a layout, so LayoutView applies MainLayout
                // explicitly.
                notFound.OpenComponent<LayoutView>(23);
                notFound.AddComponentParameter(24, "Layout", typeof(MainLayout));
                notFound.AddAttribute(25, "ChildContent", (RenderFragment)(layout =>
                    layout.AddMarkupContent(26, "<p role=\"alert\">Sorry, there's nothing at this address.</p>")));
                notFound.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
