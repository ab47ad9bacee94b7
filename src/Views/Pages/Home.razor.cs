using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Views.Layout;

namespace Pelravel.Web.Morema.Client.Views.Pages;

/// <summary>
/// Represents the home page of the application.
/// Inherits from <see cref="ComponentBase"/> to support Blazor component functionality.
/// </summary>
[Layout(typeof(EmptyLayout))]
[Route("/")]
public class Home : ComponentBase
{
    /// <summary>
    /// Renders a redirect to the map page.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The root route has no content of its own and only forwards to the map page; EmptyLayout
        // keeps the main layout from rendering during the redirect.
        builder.OpenComponent<RedirectToMap>(0);
        builder.CloseComponent();
    }
}
