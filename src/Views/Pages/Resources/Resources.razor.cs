/*
 * Lists vehicle resources in a grid and opens a resource's detail page when a row is
 * double-clicked. RowSelectHandler reads the row's id and GoToResource navigates to
 * /resources/{id}, the route the Resource page matches; breadcrumbs are built once during
 * initialization and handed to the breadcrumb component on each render.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Components.Datagrid;
using Pelravel.Web.Morema.Client.Components.Map;
using Pelravel.Web.Morema.Client.Components.Navigation;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Client.Views.Layout;
using Syncfusion.Blazor.Grids;
using System.Dynamic;

namespace Pelravel.Web.Morema.Client.Views.Pages.Resources;

[Route("/resources")]
[Authorize]
public class ResourceList : ComponentBase
{
    public const string NavigationPath = "/resources";
    [Inject]
    private ILocalizationService locale { get; set; } = default!;
    
    public List<Breadcrumb> Breadcrumbs = default!;
    [Parameter]
    public Guid ResourceId { get; set; }

    [Inject]
    public required ILocalizationService LocalizationService { get; set; }
    
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
    
    /// <summary>
    /// Navigates inside the client without a full page reload and pushes a new history entry
    /// instead of replacing the current one.
    /// </summary>
    public async Task GoToResource(Guid resourceId)
    {
        NavigationManager.NavigateTo($"{NavigationPath}/{resourceId}", false, false);
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Grid rows arrive as ExpandoObject, so the row is read by key through its dictionary
    /// interface. A row whose id is null or not GUID text is ignored and no navigation happens; an
    /// id of 42, for example, fails TryParse.
    /// </summary>
    private async Task RowSelectHandler(RecordDoubleClickEventArgs<ExpandoObject> args)
    {
        
        var data = (IDictionary<string, object>)args.RowData!;
        var value = data["id"];

        if(value != null && Guid.TryParse(value.ToString(), out var resourceId))
        {
            await GoToResource(resourceId);
        }
        
    }
    
    private string? _resourceName;
    
    /// <summary>
    /// The third breadcrumb links to /Resources/{ResourceId} and takes _resourceName as its title.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Breadcrumbs = new()
        {
            new Breadcrumb("Kort", "/Map"),
            new Breadcrumb("Ressourcer", "/Resources"),
            new Breadcrumb(_resourceName, $"/Resources/{ResourceId}"),
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "title");
        builder.AddContent(1, (string)locale["resources.title.text"]);
        builder.CloseElement();
        builder.AddMarkupContent(2, "\n");
        // Overrides .p-5 to 1rem padding with no border and adds .h-95 so the grid row fills 95%
        // of its parent's height.
        builder.AddMarkupContent(3, "<style>\n    .h-95 {\n        height: 95%;\n    }\n\n    .p-5 {\n        padding: 1rem !important;\n        border:none;\n    }\n</style>\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col-lg-12 control-section h-100");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "content-wrapper h-100");
        builder.OpenComponent<MoremaBreadcrumb>(8);
        builder.AddComponentParameter(9, "Breadcrumbs", Breadcrumbs);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n        ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row h-95");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "e-dddata");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", " p-5 bg-white border rounded control-section shadow");
        builder.OpenComponent<MoremaGrid>(17);
        // Double-clicking a grid record routes to RowSelectHandler; the grid is told to show the
        // vehicle resource type.
        builder.AddComponentParameter(18, "OnRecordDoubleClick", EventCallback.Factory.Create<RecordDoubleClickEventArgs<ExpandoObject>>(this, RowSelectHandler));
        builder.AddComponentParameter(19, "ResourceType", "vehicle");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
