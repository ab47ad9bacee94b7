/*
 * Renders a grid command cell for one trip: an icon that opens a dialog with the trip's route on a
 * map, a summary panel, and buttons to close the dialog or go to the trip's export page.
 * OnInitializedAsync takes the trip from Context and loads the resource name once, while the route
 * is fetched again on every dialog open. DetailDialog and DetailMap are component references set
 * during rendering, and OpenDialog drives both: it shows the dialog, stores the fetched route in
 * routeData, rerenders so the map receives it, then asks the map to load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NetTopologySuite.Geometries;
using Pelravel.Web.Morema.Client.Components.Button;
using Pelravel.Web.Morema.Client.Components.Dialogs;
using Pelravel.Web.Morema.Client.Components.Map;
using Pelravel.Web.Morema.Client.Components.Outputs;
using Pelravel.Web.Morema.Client.Components.Text;
using Pelravel.Web.Morema.Client.Consts;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes
{
    public class TripRouteColumn : GridCommandColumn
    {
        /// <summary>
        /// Must hold a TripViewModel: OnInitializedAsync casts it directly, so another type throws
        /// InvalidCastException and null fails when Id is read.
        /// </summary>
        [Parameter]
        public object Context { get; set; }


        /// <summary>
        /// The route as lists of points, passed to the map as its DataSource. It is null until the
        /// first open and is replaced by each fetch.
        /// </summary>
        private List<List<Point>> routeData;

        private TripViewModel CurrentTrip { get; set; }

        /// <summary>
        /// Assigned by the reference capture when the dialog renders, so it is null before the
        /// first render. OpenDialog and HideDialog run from clicks and callbacks after that.
        /// </summary>
        private MoremaDialog DetailDialog { get; set; }

        /// <summary>
        /// Captured from the map inside the dialog body; OpenDialog calls LoadDataAsync on it after
        /// each fetch that returns a route.
        /// </summary>
        private MoremaMap DetailMap { get; set; }

        [Inject] private ILocalizationService LocalizationService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        private Guid ResourceId { get; set; }

        /// <summary>
        /// Starts empty, so the bold name line renders blank until GetResource completes.
        /// </summary>
        private string ResourceName { get; set; } = string.Empty;

        [Inject] private IResourceService ResourceService { get; set; }

        private Guid TripId { get; set; }

        [Inject] private ITripLogService TripLogService { get; set; }

        /// <summary>
        /// Runs once per component instance, so later changes to Context update neither CurrentTrip
        /// nor the resource name. The await on GetResource lets a first render happen before
        /// ResourceName is filled in, and a null result would throw when ResourceName is read.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            CurrentTrip = (TripViewModel)Context;
            TripId = CurrentTrip.Id;
            ResourceId = CurrentTrip.ResourceId;
            ResourceName = (await ResourceService.GetResource(ResourceId)).ResourceName;
        }

        /// <summary>
        /// Navigates away to the trip's export route, for example
        /// /resources/{ResourceId}/trips/log/{trip Id}/export, with both Guids in their default
        /// string form; the dialog is not closed first.
        /// </summary>
        private void ExportDataToPDF()
        {
            NavigationManager.NavigateTo($"/resources/{ResourceId}/trips/log/{CurrentTrip.Id}/export");
        }


        /// <summary>
        /// Shared by the dialog's OnDialogClosed callback and the cancel button, so both ways of
        /// closing go through the same Visible flag.
        /// </summary>
        private void HideDialog()
        {
            DetailDialog.Visible = false;
        }

        private async Task OpenDialog()
        {
            // The dialog is made visible before the fetch, so it can open while the route is still
            // loading.
            DetailDialog.Visible = true;
            routeData = await TripLogService.GetTripRoute(CurrentTrip.ResourceId, CurrentTrip.Id);
            // StateHasChanged rerenders this component so the map's DataSource parameter gets the
            // new routeData before LoadDataAsync is called. A null route skips the load.
            StateHasChanged();
            if (routeData != null)
            {
                await DetailMap.LoadDataAsync();
            }
        }

        /// <summary>
        /// Emits a style block, the trigger icon and the dialog. The body is delegated to
        /// BuildDialogBody, whose sequence numbers 12 to 67 sit between the header's and the
        /// footer's, so the numbering stays continuous across this component.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // hover-effect styles the icon, route-info places the summary panel absolutely over
            // the top-left of the map, and route-container clips the map to rounded corners.
            __builder.AddMarkupContent(0, "<style>\n    .hover-effect:hover {\n        cursor: pointer;\n        background-color: #d5d5d5;\n    }\n\n    .route-info{\n        position: absolute;\n        left: 1rem;\n        background-color: white;\n        box-shadow: rgba(0, 0, 0, 0.15) 2.4px 2.4px 3.2px;\n        border-radius: 8px;\n        padding: 7px;\n        top: 4rem;\n    }\n\n    .route-container{\n        width: auto;\n        height: 100%;\n        overflow: hidden;\n        border-radius: 8px;\n    }\n</style>\n");

            __builder.OpenComponent<SfIcon>(1);
            __builder.AddComponentParameter(2, "IconCss", "e-flat fa-regular fa-location-dot hover-effect");
            __builder.AddComponentParameter(3, "Title", (string)LocalizationService["route"]);
            // Clicking calls OpenDialog, which loads the route; the dialog itself starts closed
            // through InitialDialogStateOpen.
            __builder.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDialog));
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\n\n");

            __builder.OpenComponent<MoremaDialog>(6);
            __builder.AddComponentParameter(7, "InitialDialogStateOpen", false);
            __builder.AddComponentParameter(8, "OnDialogClosed", EventCallback.Factory.Create(this, HideDialog));
            __builder.AddAttribute(9, "MoremaDialogHeaderContent", (RenderFragment)(header =>
            {
                header.AddContent(10, (string)LocalizationService["route"]);
            }));
            // Passed as a method group converted to RenderFragment, so the body is rebuilt from
            // the current routeData and CurrentTrip each time the dialog renders it.
            __builder.AddAttribute(11, "MoremaDialogBodyContent", (RenderFragment)BuildDialogBody);
            __builder.AddAttribute(68, "MoremaDialogFooterContent", (RenderFragment)(footer =>
            {
                footer.OpenElement(69, "div");
                footer.AddAttribute(70, "class", "d-inline-flex");

                footer.OpenComponent<MoremaButton>(71);
                footer.AddComponentParameter(72, "ContextContent", (string)LocalizationService["cancel"]);
                footer.AddComponentParameter(73, "CssClass", "");
                footer.AddComponentParameter(74, "Id", "export-close-button-route");
                footer.AddComponentParameter(75, "EventId", "export-close-button-route");
                footer.AddComponentParameter(76, "OnClickEvent", EventCallback.Factory.Create(this, HideDialog));
                footer.CloseComponent();
                footer.AddMarkupContent(77, "\n            ");

                footer.OpenComponent<MoremaButton>(78);
                footer.AddComponentParameter(79, "ContextContent", (string)LocalizationService["export"]);
                footer.AddComponentParameter(80, "CssClass", "");
                footer.AddComponentParameter(81, "EventId", "export-button-route");
                footer.AddComponentParameter(82, "Id", "export-button-route");
                footer.AddComponentParameter(83, "OnClickEvent", EventCallback.Factory.Create(this, ExportDataToPDF));
                footer.CloseComponent();

                footer.CloseElement();
            }));
            // Stores the rendered dialog instance so OpenDialog and HideDialog can set its Visible
            // property directly.
            __builder.AddComponentReferenceCapture(84, value => DetailDialog = (MoremaDialog)value);
            __builder.CloseComponent();
        }

        private void BuildDialogBody(RenderTreeBuilder body)
        {
            body.OpenElement(12, "div");
            body.AddAttribute(13, "class", "route-container");

            body.OpenComponent<MoremaMap>(14);
            // routeData is null until the first open, so the map first renders without data.
            body.AddComponentParameter(15, "DataSource", routeData);
            body.AddComponentParameter(16, "OverwriteExistingLayer", true);
            body.AddComponentParameter(17, "LayerType", LayerType.Route);
            body.AddComponentReferenceCapture(18, value => DetailMap = (MoremaMap)value);
            body.CloseComponent();
            body.AddMarkupContent(19, "\n            ");

            body.OpenElement(20, "div");
            body.AddAttribute(21, "class", "route-info");
            // The panel's content renders only once CurrentTrip is set; the outer route-info div
            // is emitted either way.
            if (CurrentTrip != null)
            {
                body.OpenElement(22, "div");
                body.AddAttribute(23, "class", "d-flex flex-column");

                body.OpenElement(24, "div");
                body.AddAttribute(25, "class", "d-inline-flex");
                body.OpenComponent<MoremaText>(26);
                body.AddComponentParameter(27, "TextType", TextType.Bold);
                body.AddAttribute(28, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(29, ResourceName);
                }));
                body.CloseComponent();
                body.CloseElement();
                body.AddMarkupContent(30, "\n                        <br>\n\n                        ");

                body.OpenElement(31, "div");
                body.AddAttribute(32, "class", "d-inline-flex");
                body.OpenComponent<MoremaOutputDateTime>(33);
                body.AddComponentParameter(34, "Value", CurrentTrip?.StartedAt);
                body.CloseComponent();
                body.AddMarkupContent(35, "\n                            &nbsp;-&nbsp;\n                            ");
                body.OpenComponent<MoremaOutputDateTime>(36);
                body.AddComponentParameter(37, "Value", CurrentTrip?.EndedAt);
                body.CloseComponent();
                body.CloseElement();
                body.AddMarkupContent(38, "\n\n                        ");

                body.OpenElement(39, "div");
                body.AddAttribute(40, "class", "d-inline-flex");
                body.OpenComponent<MoremaText>(41);
                body.AddAttribute(42, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(43, CurrentTrip?.OriginAddress);
                    text.AddContent(44, " - ");
                    text.AddContent(45, CurrentTrip?.DestinationAddress);
                }));
                body.CloseComponent();
                body.CloseElement();
                body.AddMarkupContent(46, "\n                        <br>\n\n                        ");

                body.OpenElement(47, "div");
                body.AddAttribute(48, "class", "d-inline-flex");
                body.OpenComponent<MoremaText>(49);
                body.AddComponentParameter(50, "TextType", TextType.Bold);
                body.AddAttribute(51, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(52, $"{LocalizationService["duration"]}:");
                }));
                body.CloseComponent();
                body.AddMarkupContent(53, "\n                            &nbsp;\n                            ");
                body.OpenComponent<MoremaOutputTimeDuration>(54);
                // Unlike the surrounding null-conditional accesses, CurrentTrip is read directly
                // here; the enclosing null check keeps it from failing.
                body.AddComponentParameter(55, "Value", CurrentTrip.Duration);
                body.CloseComponent();
                body.CloseElement();
                body.AddMarkupContent(56, "\n\n                        ");

                body.OpenElement(57, "div");
                body.AddAttribute(58, "class", "d-inline-flex");
                body.OpenComponent<MoremaText>(59);
                body.AddComponentParameter(60, "TextType", TextType.Bold);
                body.AddAttribute(61, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(62, $"{LocalizationService["distance"]}:");
                }));
                body.CloseComponent();
                body.AddMarkupContent(63, "\n                            &nbsp;\n                            ");
                body.OpenComponent<MoremaOutputDecimal>(64);
                // Length is divided by 1000 and followed by the literal " km", so it is read as
                // metres: a Length of 12500 gives 12.5 when Length is floating-point. The number
                // of digits shown comes from the shared DisplayFormats.SignificantDigits constant.
                double? distanceInKm = CurrentTrip?.Length / 1000;
                body.AddComponentParameter(65, "Value", distanceInKm);
                body.AddComponentParameter(66, "SignificantDigits", DisplayFormats.SignificantDigits);
                body.CloseComponent();
                body.AddMarkupContent(67, " km\n\n                        ");
                body.CloseElement();

                body.CloseElement();
            }
            body.CloseElement();

            body.CloseElement();
        }
    }
}
