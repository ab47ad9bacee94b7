/*
 * Renders the map page inside MapLayout: a localized title element followed by the map component.
 * The component is named with global:: because inside this class the bare name Map resolves to the
 * page itself, not to the component in Components.Map.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Components.Datagrid;
using Pelravel.Web.Morema.Client.Components.Map;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Client.Views.Layout;

namespace Pelravel.Web.Morema.Client.Views.Pages.Resources;

[Route("/map")]
[Authorize]
[Layout(typeof(MapLayout))]
public class Map : ComponentBase
{
    public const string NavigationPath = "/map";
    
    [Inject]
    private ILocalizationService locale { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "title");
        builder.AddContent(1, (string)locale["map.title.text"]);
        builder.CloseElement();
        builder.AddMarkupContent(2, "\n\n");
        builder.OpenComponent<global::Pelravel.Web.Morema.Client.Components.Map.Map>(3);
        builder.CloseComponent();
    }
}
