/*
 * Shows one resource's details as tabs, one per tab returned by the resource service, plus a trip
 * log tab for vehicle resources once the trip log feature settings have loaded. OnInitializedAsync
 * fetches the resource and its model category, loads those settings, builds the month list and
 * preselects the current month, which sets StartUtc and EndUtc. The render methods read that
 * shared state: the trip log tab passes the range to the grid, and choosing a month in the
 * dropdown calls LoadTrips, which resets the range and re-renders so the grid receives the new
 * bounds.
 */
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Pelravel.Web.Morema.Client.Components.Datagrid;
using Pelravel.Web.Morema.Client.Components.Dropdowns;
using Pelravel.Web.Morema.Client.Components.Navigation;
using Pelravel.Web.Morema.Client.Components.Resources;
using Pelravel.Web.Morema.Client.Components.Tabs;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Pelravel.Web.Morema.Shared.Models;
using Microsoft.JSInterop;
using Pelravel.Web.Morema.Shared.ViewModels;
using Syncfusion.Blazor.Buttons;

namespace Pelravel.Web.Morema.Client.Views.Pages.Resources;

/// <summary>
/// The guid constraint keeps non-GUID ids from matching this route; Tab is optional and, when
/// present, is handed to the tabs component as the title to open.
/// </summary>
[Route("/resources/{ResourceId:guid}/{Tab?}")]
[Authorize]
public class Resource : ComponentBase
{
    public const string NavigationPath = "/resources";
    /// <summary>
    /// Gates the trip log tab together with isResourceModelVehicle; false until the dynamic
    /// settings finish initializing.
    /// </summary>
    public bool FeatureSettingsLoaded { get; set; }

    [Inject]
    public required IFileService FileService { get; set; }
    public bool IsDialogVisible { get; set; }
    [Inject]
    public required IJSRuntime JsRuntime { get; set; }
    
    [Inject]
    public required ILocalizationService LocalizationService { get; set; }
    
    [Parameter]
    public Guid ResourceId { get; set; }
    
    [Parameter]
    public string? Tab { get; set; }
    
    [Parameter]
    public string? ResourceName { get; set; }
    
    [Inject]
    public required IResourceService ResourceService { get; set; }
    [Inject]
    public required ITripLogService TripLogService { get; set; }

    [Inject]
    private ILogger<Resource> Logger { get; set; } = default!;

    /// <summary>
    /// Month names paired with their 1-based month numbers, used as the dropdown's data source;
    /// null until OnInitializedAsync reaches the month list step.
    /// </summary>
    private List<KeyValuePair<string, int>>? _monthsInAYear;
    private MoremaDropdown<int> MonthDropdown { get; set; } = default!;

    private MoremaTabs MoremaTab { get; set; } = default!;
    
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
    
    /// <summary>
    /// The month currently shown, passed to the dropdown as its initial value and updated by
    /// LoadTrips.
    /// </summary>
    private KeyValuePair<string, int> SelectedMonth { get; set; }
    
    [Inject]
    private IDynamicUserSettings<TripLogFeatureSettings> TripLogFeaturesSettings { get; set; } = default!;

    public List<Breadcrumb> Breadcrumbs { get; set; } = default!;
    
    private string? _resourceName;
    private bool isResourceModelVehicle;

    private MoremaGrid TriplogGrid { get; set; } = default!;
    
    /// <summary>
    /// Starts empty so a render before the service call returns draws no resource tabs instead of
    /// failing on null.
    /// </summary>
    private List<ResourceTabResponse> _resourceTabs = [];

    protected override async Task OnInitializedAsync()
    {
        var resource = await ResourceService.GetResource(ResourceId);
        _resourceName = resource.ResourceName;
        _resourceTabs = resource.Tabs;
        // MoremaTab is only captured after the first render, so setting it here relies on the
        // reference already being assigned when this runs; it must precede the tabs' first draw.
        if (Tab != null)
        {
            MoremaTab.TargetTabTitle = Tab;
        }
        
        await LoadFeatureSettings();
        
        // MonthNames holds 13 entries for 12-month calendars, the last one empty, so empty names
        // are dropped first; the index is taken after filtering, giving January 1 through December
        // 12.
        _monthsInAYear = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames
            .Where(m => !string.IsNullOrEmpty(m))
            .Select((month, index) => new KeyValuePair<string, int>(month, index + 1))
            .ToList();
        
        // Preselects the current UTC month and loads its range for the grid.
        LoadTrips(_monthsInAYear.Find(x => x.Value == DateTime.UtcNow.Month));

        // The category is compared ignoring case, so Vehicle or VEHICLE also enable the trip log
        // tab; any other value leaves it hidden.
        var category = await ResourceService.GetResourceModelCategory(ResourceId);
        if (category.Equals("vehicle", StringComparison.OrdinalIgnoreCase))
        {
            isResourceModelVehicle = true;
        }
        Breadcrumbs = new()
        {
            new Breadcrumb("Kort", "/Map"),
            new Breadcrumb("Ressourcer", "/Resources"),
            new Breadcrumb(_resourceName, $"/Resources/{ResourceId}"),
        };
    }

    /// <summary>
    /// Awaits the user's trip log settings before flagging them loaded, so the trip log tab can
    /// only appear after initialization completes.
    /// </summary>
    private async Task LoadFeatureSettings()
    {
        await TripLogFeaturesSettings.PerformInitializationAsync();
        FeatureSettingsLoaded = true;
    }

    public DateTime StartUtc { get; set; }
    public DateTime EndUtc { get; set; }

    /// <summary>
    /// Builds a whole-month UTC range in the current UTC year. Example: month 3 gives StartUtc 1
    /// March 00:00:00.000 and EndUtc one millisecond before 1 April, i.e. 31 March 23:59:59.999, so
    /// the end is inclusive and month lengths and leap years need no special case. StateHasChanged
    /// makes the grid receive the new bounds.
    /// </summary>
    private void LoadTrips(KeyValuePair<string, int> month)
    {
        SelectedMonth = month;
        StartUtc = new DateTime(DateTime.UtcNow.Year, month.Value, 1, 0, 0, 0, DateTimeKind.Utc);
        EndUtc = StartUtc.AddMonths(1).AddMilliseconds(-1);
        StateHasChanged();
    }
    
    /// <summary>
    /// A checked switch marks the trip Private and an unchecked one Business; the trip object is
    /// changed before UpdateTrip is awaited, so it keeps the new type even if the update throws.
    /// </summary>
    private async Task OnTripTypeChange(ChangeEventArgs<bool> changeEventArgs, TripViewModel trip)
    {
        trip.TripType = changeEventArgs.Checked ? TripType.Private : TripType.Business;
        await TripLogService.UpdateTrip(trip);
        StateHasChanged();
    }

    /// <summary>
    /// The tabs' child content is rebuilt on each render from _resourceTabs and the two trip log
    /// flags, so a change to either shows up on the next render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "title");
        builder.AddContent(1, (string)LocalizationService["resources.title.text"]);
        builder.CloseElement();
        builder.AddMarkupContent(2, "\n");
        builder.AddMarkupContent(3, "<style>\n    .p-5 {\n        padding: 1rem !important;\n    }\n</style>\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", " resource-border-container ");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "id", "resource-container");
        builder.AddAttribute(8, "class", "container-fluid pt-3");
        builder.OpenComponent<MoremaBreadcrumb>(9);
        builder.AddComponentParameter(10, "Breadcrumbs", Breadcrumbs);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n\n        ");
        builder.OpenComponent<MoremaTabs>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(tabsBuilder =>
        {
            foreach (var tab in _resourceTabs)
            {
                tabsBuilder.OpenComponent<MoremaTabItem>(14);
                tabsBuilder.AddComponentParameter(15, "Title", (string)LocalizationService[tab.Name]);
                // Each iteration's tab is captured by its own lambda, so every tab item renders
                // its own categories when the fragment runs later.
                tabsBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(tabBuilder => BuildResourceTab(tabBuilder, tab)));
                tabsBuilder.CloseComponent();
            }

            // Both conditions are needed: only vehicle resources get a trip log, and only after
            // the feature settings are initialized.
            if (isResourceModelVehicle && FeatureSettingsLoaded)
            {
                tabsBuilder.OpenComponent<MoremaTabItem>(17);
                tabsBuilder.AddComponentParameter(18, "Title", (string)LocalizationService["triplog"]);
                tabsBuilder.AddAttribute(19, "ChildContent", (RenderFragment)BuildTripLogTab);
                tabsBuilder.CloseComponent();
            }
        }));
        builder.AddComponentReferenceCapture(20, value => MoremaTab = (MoremaTabs)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out one half-width column per category on extra-large screens, each a ResourceInfo
    /// showing the category name and entries; a null or empty category list shows a fixed fallback
    /// heading instead.
    /// </summary>
    private void BuildResourceTab(RenderTreeBuilder builder, ResourceTabResponse tab)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container-fluid-xl");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "id", "resource-content-row");
        builder.AddAttribute(4, "class", "row");
        if (tab.Categories != null && tab.Categories.Count > 0)
        {
            foreach (var category in tab.Categories)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "col-xl-6 pb-2");
                builder.OpenComponent<ResourceInfo>(7);
                builder.AddComponentParameter(8, "DataTitle", category.Name);
                builder.AddComponentParameter(9, "Data", category.Entries);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            builder.AddMarkupContent(10, "<h1>\n                                    Ingen info at vise.\n                                </h1>");
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the trip log tab: a month dropdown above a trip log grid scoped to this resource and
    /// the StartUtc to EndUtc range.
    /// </summary>
    private void BuildTripLogTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container-fluid-xl");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "id", "resource-content-row");
        builder.AddAttribute(4, "class", "row");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-12");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", " p-5 bg-white border rounded control-section shadow");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pb-1 d-flex flex-row filter-container");
        builder.OpenElement(11, "div");
        builder.OpenComponent<MoremaDropdown<int>>(12);
        // The grid below reads StartUtc and EndUtc, set for the preselected month and again for
        // each month picked through the dropdown callback.
        builder.AddComponentParameter(13, "InitialValue", SelectedMonth);
        // LoadTrips runs as the dropdown's callback with the chosen month pair, and the
        // EventCallback re-renders this page after it returns.
        builder.AddComponentParameter(14, "OnValueChangedCallback", EventCallback.Factory.Create<KeyValuePair<string, int>>(this, LoadTrips));
        builder.AddComponentParameter(15, "DataSource", _monthsInAYear);
        builder.AddComponentParameter(16, "PlaceholderText", (string)LocalizationService["select.month"]);
        builder.AddComponentReferenceCapture(17, value => MonthDropdown = (MoremaDropdown<int>)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n                                    ");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "row h-100 w-100");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "e-dddata");
        builder.OpenComponent<MoremaGrid>(23);
        // This page passes the grid no row data, only the resource type, id and date bounds.
        builder.AddComponentParameter(24, "ResourceType", "triplog");
        builder.AddComponentParameter(25, "ResourceId", ResourceId);
        builder.AddComponentParameter(26, "StartDateTime", StartUtc);
        builder.AddComponentParameter(27, "EndDateTime", EndUtc);
        builder.AddComponentReferenceCapture(28, value => TriplogGrid = (MoremaGrid)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
