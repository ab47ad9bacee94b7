using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.Resources;
using Syncfusion.Blazor.DropDowns;
using System.Net.Http.Json;
using System.Text.Json;

namespace Pelravel.Web.Morema.Client.Components.Map.MapSettings
{
    /// <summary>
    /// Municipality picker: the user picks from a list loaded once at start, and each new pick
    /// fetches that border as GeoJSON and reports it to the parent.
    /// </summary>
    public class MapFilters : ComponentBase
    {
        /// <summary>
        ///  OnLayerAdded Callback for filter selected
        /// </summary>
        [Parameter] public EventCallback<(List<string> currentFilter, string geometryString, string? filterName)> OnLayerAdded { get; set; }

        /// <summary>
        /// dropdown object
        /// </summary>
        private SfDropDownList<string, Municipal> Dropdown { get; set; }

        /// <summary>
        /// dropdown icon
        /// </summary>
        private ElementReference DropdownIcon { get; set; }

        /// <summary>
        /// Http client
        /// </summary>
        [Inject] private HttpClient HttpClient { get; set; }

        /// <summary>
        /// JS runtime
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Region Service
        /// </summary>
        [Inject] private IRegionService RegionService { get; set; }

        /// <summary>
        /// List of municipal
        /// </summary>
        private List<Municipal> Municipals { get; set; } = new();

        /// <summary>
        /// Locale is the resource to use for translation.
        /// </summary>
        [Inject] private IStringLocalizer<Language> locale { get; set; }

        /// <summary>
        /// Names already added, in the order picked. The same list instance is passed to
        /// OnLayerAdded each time, so the parent sees later additions in it too.
        /// </summary>
        private readonly List<string> currentFilter = new List<string>();

        /// <summary>
        /// Script that keeps the filter popup open while the mouse is on it.
        /// </summary>
        private const string FilterScript = @"<script>

    function toggleDropdownIcon(dropdownIconElement, dropdownisOpen) {
        if (!dropdownisOpen) {
            dropdownIconElement.classList.remove(""filter-image-dropdown-icon-active"");
        } else {
            dropdownIconElement.classList.add(""filter-image-dropdown-icon-active"");
        }
    }

    function stayOpen() {
        var dropdownlist = document.getElementById('morema-filter-dropdown-list_popup');
        dropdownlist.onmouseenter = function () {
            transition.style.visibility = 'visible';
            transition.classList.add('transition-stay-open');
        };
    }

    let isMouseOnElement = false;

    // Add event listeners for mouseover and mouseout
    transition.addEventListener('mouseover', function () {
        isMouseOnElement = true;
    });
    transition.addEventListener('mouseout', function (event) {
        if (!transition.contains(event.relatedTarget)) {
            isMouseOnElement = false;
        }
    });

    function close() {
        if (!isMouseOnElement) {
            transition.style.visibility = 'hidden';
        } else {
            transition.style.visibility = 'visible';
        }
    }
</script>";

        /// <summary>
        /// Adds the Layer to the Map
        /// </summary>
        /// <param name="city"></param>
        /// <returns></returns>
        public async Task AddLayer(string city)
        {
            // A name already in the filter is ignored, so one municipality is never fetched or
            // reported twice.
            if (currentFilter.Contains(city))
                return;

            // The name is recorded before the request is sent, so a second pick meanwhile returns
            // early. If the request throws, the name is dropped again so it can be picked anew.
            currentFilter.Add(city);
            // The municipality name is placed in the query string as given, with no encoding.
            string callURI = $"https://api.dataforsyningen.dk/kommuner?navn={city}&format=geojson";

            // The response is read as a raw JsonElement and passed on as text, so this component
            // never depends on the GeoJSON shape.
            JsonElement content;
            try
            {
                content = await HttpClient.GetFromJsonAsync<JsonElement>(callURI);
            }
            catch
            {
                currentFilter.Remove(city);
                throw;
            }
            // The third value is the picked name, which the parent can use as the layer name.
            await OnLayerAdded.InvokeAsync((currentFilter, content.GetRawText(), city));

        }

        /// <summary>
        /// Show the dropdown to choose layer
        /// </summary>
        /// <returns></returns>
        public async Task ChooseLayer()
        {
            // isVisible is tracked only here, so the button toggles between opening and closing
            // the popup.
            if (isVisible)
            {
                // The flag is cleared before the awaits, so a second click during them takes the
                // open branch.
                isVisible = false;
                await Dropdown.HidePopupAsync();
                // close and stayOpen are functions from FilterScript, and the script must already
                // be in the page. The JS close only hides the transition element when the mouse is
                // not on it.
                await JSRuntime.InvokeVoidAsync("close");
                await JSRuntime.InvokeVoidAsync("toggleDropdownIcon", DropdownIcon, false);
            }
            else
            {
                // Opening calls stayOpen, which sets the popup's one mouseenter handler.
                isVisible = true;
                await Dropdown.ShowPopupAsync();
                await JSRuntime.InvokeVoidAsync("stayOpen");
                await JSRuntime.InvokeVoidAsync("toggleDropdownIcon", DropdownIcon, true);
            }
        }

        /// <summary>
        /// When the dropdown is closed
        /// </summary>
        /// <returns></returns>
        public async Task OnDropdownClose()
        {
            // Runs when the dropdown closes by itself, for example after a selection, so the next
            // button click opens it again.
            isVisible = false;
            await JSRuntime.InvokeVoidAsync("toggleDropdownIcon", DropdownIcon, false);
            await JSRuntime.InvokeVoidAsync("close");
        }

        /// <summary>
        /// When you select a value in the dropdown
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task OnDropdownValueChange(ChangeEventArgs<string, Municipal> args)
        {
            // Only the display name is used. The Code value bound in field settings is not passed
            // on.
            var newDataSourceItem = args.ItemData;
            await AddLayer(newDataSourceItem.Name);
        }

        /// <summary>
        /// Initializes the component.
        /// This method is called when the component is first initialized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The list is loaded once. A render before this finishes shows an empty data source.
            Municipals = await RegionService.GetMunicipals();
        }

        /// <summary>
        /// Renders the filter dropdown, its toggle button and the supporting script.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex-column dropdown-display dropdown-container-list");
            builder.OpenComponent<SfDropDownList<string, Municipal>>(2);
            // The script looks up the popup by this id plus the "_popup" suffix, so the two must
            // change together.
            builder.AddComponentParameter(3, "id", "morema-filter-dropdown-list");
            builder.AddComponentParameter(4, "AllowFiltering", true);
            builder.AddComponentParameter(5, "FilterBarPlaceholder", locale["map.filter.dropdown.filterbarplaceholder.text"].Value);
            builder.AddComponentParameter(6, "Width", "300px");
            builder.AddComponentParameter(7, "DataSource", Municipals);
            // Field settings map Name to the shown text and Code to the value. The events route
            // changes and closes back to this component.
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DropDownListFieldSettings>(9);
                content.AddComponentParameter(10, "Text", "Name");
                content.AddComponentParameter(11, "Value", "Code");
                content.CloseComponent();
                content.OpenComponent<DropDownListEvents<string, Municipal>>(12);
                content.AddComponentParameter(13, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<string, Municipal>>(this, OnDropdownValueChange));
                content.AddComponentParameter(14, "Closed", EventCallback.Factory.Create<ClosedEventArgs>(this, OnDropdownClose));
                content.CloseComponent();
            }));
            // Dropdown is null until the first render has run, so ChooseLayer before that would
            // throw.
            builder.AddComponentReferenceCapture(15, reference => Dropdown = (SfDropDownList<string, Municipal>)reference);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "id", "map-filters-button");
            builder.AddAttribute(18, "class", "d-inline-flex flex-column p-2 text-center filter-hover");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChooseLayer));
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "d-inline-flex flex-row  dropdown-container align-items-center filter-image-style");
            builder.OpenElement(22, "img");
            builder.AddAttribute(23, "id", "map-filters-image");
            builder.AddAttribute(24, "class", "filter-image-resize-dropdown");
            builder.AddAttribute(25, "src", "media/borders_map.png");
            builder.AddAttribute(26, "alt", locale["map.filter.dropdown.icon.alttext"].Value);
            builder.CloseElement();
            builder.OpenElement(27, "svg");
            builder.AddAttribute(28, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(29, "width", "16");
            builder.AddAttribute(30, "height", "16");
            builder.AddAttribute(31, "fill", "currentColor");
            builder.AddAttribute(32, "class", "bi bi-caret-down-fill always-show");
            builder.AddAttribute(33, "viewBox", "0 0 16 16");
            // DropdownIcon is passed to toggleDropdownIcon to add or remove the active class.
            builder.AddElementReferenceCapture(34, reference => DropdownIcon = reference);
            builder.AddMarkupContent(35, "<path d=\"M7.247 11.14 2.451 5.658C1.885 5.013 2.345 4 3.204 4h9.592a1 1 0 0 1 .753 1.659l-4.796 5.48a1 1 0 0 1-1.506 0z\"></path>");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "id", "map-filters-text");
            builder.AddAttribute(38, "class", "filter-image-text");
            builder.AddContent(39, locale["map.filter.dropdown.icon.text"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The script is rendered as raw markup after the controls on every render.
            builder.AddMarkupContent(40, FilterScript);
        }

        /// <summary>
        /// Holds if the dropdown is open or closed
        /// </summary>
        private bool isVisible = false;
    }
}
