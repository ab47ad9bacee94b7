/*
 * Print view of one logged trip for a resource. On initialization it loads the trip, the resource
 * name and the route points, then opens a dialog. The dialog body holds a map of the route and,
 * once the trip is loaded, the resource name, start and end times, addresses, duration and
 * distance. When the map reports its data loaded, the browser's print command runs. Closing the
 * dialog calls the goBack script to return to the previous page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;

using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;
using Pelravel.Web.Morema.Client.Components.Dialogs;
using Pelravel.Web.Morema.Client.Components.Map;
using Pelravel.Web.Morema.Client.Components.Outputs;
using Pelravel.Web.Morema.Client.Components.Text;
using Pelravel.Web.Morema.Client.Consts;
using Microsoft.JSInterop;
using NetTopologySuite.Geometries;

namespace Pelravel.Web.Morema.Client.Views.Pages.Resources.Trips.Log;

/// <summary>
/// Both route parameters must be GUIDs for the route to match; they identify the resource and the
/// trip the page loads.
/// </summary>
[Authorize]
[Route("/resources/{ResourceId:guid}/trips/log/{TripId:guid}/export")]
public class TripLogExport : ComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] public ILocalizationService LocalizationService { get; set; }
    [Inject] public ITripLogService TripLogService { get; set; }
    [Inject] public IResourceService ResourceService { get; set; }

    [Parameter]
    public Guid ResourceId { get; set; }

    [Parameter]
    public Guid TripId { get; set; }

    public TripViewModel CurrentTrip { get; set; }

    public MoremaDialog Dialog { get; set; }

    public MoremaMap DetailMap { get; set; }

    private string resourceName;

    /// <summary>
    /// Route as a list of point sequences, handed to the map as its data source.
    /// </summary>
    private List<List<Point>> routeData;

    /// <summary>
    /// Bound to the map's OnDataLoaded, so the print dialog opens only after the map signals that
    /// its data is loaded.
    /// </summary>
    private async Task PrintPage()
    {
        await JSRuntime.InvokeVoidAsync("print");
    }

    /// <summary>
    /// Loads trip, resource and route one after another, each awaited before the next. The dialog
    /// opens only after all three have arrived, since it is created with InitialDialogStateOpen
    /// false.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        CurrentTrip = await TripLogService.GetTrip(ResourceId, TripId);
        var resource = await ResourceService.GetResource(ResourceId);
        resourceName = resource.ResourceName;

        routeData = await TripLogService.GetTripRoute(ResourceId, TripId);

        Dialog.Visible = true;
    }

    /// <summary>
    /// Runs when the dialog closes and calls the goBack function, whose body, history.back(), sits
    /// in the script markup rendered below the dialog.
    /// </summary>
    private async Task GoToPreviousPage()
    {
        await JSRuntime.InvokeVoidAsync("goBack");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers run through the nested fragments and BuildDialogBody (4 to 58), leaving
        // 59 to 61 here. Blazor diffs by these constant, ascending numbers within each builder, so
        // they should stay fixed when the markup is edited.
        builder.OpenComponent<MoremaDialog>(0);
        builder.AddComponentParameter(1, "InitialDialogStateOpen", false);
        builder.AddComponentParameter(2, "OnDialogClosed", EventCallback.Factory.Create(this, GoToPreviousPage));
        builder.AddAttribute(3, "MoremaDialogHeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MoremaDialogHeader>(4);
            header.AddAttribute(5, "ChildContent", (RenderFragment)(title => title.AddContent(6, LocalizationService["route"])));
            header.CloseComponent();
        }));
        builder.AddAttribute(7, "MoremaDialogBodyContent", (RenderFragment)(body =>
        {
            body.OpenComponent<MoremaDialogContent>(8);
            body.AddAttribute(9, "ChildContent", (RenderFragment)BuildDialogBody);
            body.CloseComponent();
        }));
        // Captures the rendered dialog instance into Dialog, which OnInitializedAsync uses to make
        // it visible.
        builder.AddComponentReferenceCapture(59, value => Dialog = (MoremaDialog)value);
        builder.CloseComponent();
        builder.AddMarkupContent(60, "\n");
        builder.AddMarkupContent(61, "<script>\n    function goBack() {\n        history.back();\n    }\n</script>");
    }

    private void BuildDialogBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "style", "width:100%; height:100%; overflow:hidden; border-radius: 8px;");
        builder.OpenComponent<MoremaMap>(12);
        builder.AddComponentParameter(13, "OnDataLoaded", EventCallback.Factory.Create(this, PrintPage));
        // routeData stays null until OnInitializedAsync has loaded it, so any render before that
        // passes null to the map.
        builder.AddComponentParameter(14, "DataSource", routeData);
        builder.AddComponentParameter(15, "OverwriteExistingLayer", true);
        builder.AddComponentParameter(16, "LayerType", default(LayerType));
        builder.AddComponentReferenceCapture(17, value => DetailMap = (MoremaMap)value);
        builder.CloseComponent();
        builder.CloseElement();

        // The details block renders only once CurrentTrip is loaded; before that the dialog body
        // shows just the map container.
        if (CurrentTrip != null)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "d-flex flex-column");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "d-inline-flex");
            builder.OpenComponent<MoremaHeaderText>(22);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(header => header.AddContent(24, resourceName)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n                    <br>\n\n                    ");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "d-inline-flex");
            builder.OpenComponent<MoremaOutputDateTime>(28);
            // Start and end times go to two date-time outputs separated by a dash.
            builder.AddComponentParameter(29, "Value", CurrentTrip?.StartedAt);
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\n                        &nbsp;-&nbsp;\n                        ");
            builder.OpenComponent<MoremaOutputDateTime>(31);
            builder.AddComponentParameter(32, "Value", CurrentTrip?.EndedAt);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n\n                    ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "d-inline-flex");
            builder.OpenComponent<MoremaText>(36);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(38, CurrentTrip?.OriginAddress);
                text.AddContent(39, " - ");
                text.AddContent(40, CurrentTrip?.DestinationAddress);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n                    <br>\n\n                    ");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "d-inline-flex");
            builder.OpenComponent<MoremaLabel>(44);
            // Labels come from the localization service by key with a colon appended, e.g. the
            // 'duration' entry followed by ':'.
            builder.AddComponentParameter(45, "LabelText", $"{LocalizationService["duration"]}:");
            builder.CloseComponent();
            builder.AddMarkupContent(46, "\n                        &nbsp;\n                        ");
            builder.OpenComponent<MoremaOutputTimeDuration>(47);
            builder.AddComponentParameter(48, "Value", CurrentTrip.Duration);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n\n                    ");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "d-inline-flex");
            builder.OpenComponent<MoremaLabel>(52);
            builder.AddComponentParameter(53, "LabelText", $"{LocalizationService["distance"]}:");
            builder.CloseComponent();
            builder.AddMarkupContent(54, "\n                        &nbsp;\n                        ");
            builder.OpenComponent<MoremaOutputDecimal>(55);
            // Length is divided by 1000 and shown with the ' km' suffix added after the component;
            // SignificantDigits comes from the shared display formats.
            builder.AddComponentParameter(56, "Value", CurrentTrip?.Length / 1000);
            builder.AddComponentParameter(57, "SignificantDigits", DisplayFormats.SignificantDigits);
            builder.CloseComponent();
            builder.AddMarkupContent(58, " km\n\n                    ");
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
