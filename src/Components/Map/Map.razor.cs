/*
 * Hosts the resource map view, built by hand in BuildRenderTree: a BaseMap with resource markers,
 * the active filter lists, layer and zoom controls, and a marker info popup. After the first
 * render, GetPositions pages through the resource service and adds markers to BaseMap, and a timer
 * then repeats that load every 30 seconds. Child components report user actions through
 * EventCallbacks, whose handlers forward them to BaseMap and replace or clear FilterItems, which
 * both filter list components receive. BaseMap and MarkerInfo are set by reference capture while
 * rendering, so every handler that uses them depends on the first render having completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using BruTile.Predefined;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using Pelravel.Web.Morema.Client.Components.Map.MapSettings;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Pelravel.Web.Morema.Shared.Models;
using Timer = System.Timers.Timer;

namespace Pelravel.Web.Morema.Client.Components.Map;

public class Map : ComponentBase, IDisposable
{
    /// <summary>
    /// Scope attribute written on each element this component renders so its scoped CSS selectors
    /// match; the same literal is repeated inside HoverScript and the raw markup strings below, so
    /// all of them must change together.
    /// </summary>
    private const string CssScope = "b-ylmau46jdq";

    /// <summary>
    /// Shows the element with class transition while the pointer is over parent-div or
    /// transition-trigger, and hides it on leave unless the pointer has moved onto transition
    /// itself. querySelector binds only the first match of each class, and the elements must
    /// already exist when the script runs, which is why it is emitted last.
    /// </summary>
    private const string HoverScript = """
        <script b-ylmau46jdq>
            var transitionTrigger = document.querySelector('.transition-trigger');
            var transition = document.querySelector('.transition');
            var parentdiv = document.querySelector('.parent-div');

            parentdiv.addEventListener('mouseenter', function () {
                transition.style.visibility = 'visible';
            });

            parentdiv.addEventListener('mouseleave', function () {
                if (!transition.matches(':hover')) {
                    transition.style.visibility = 'hidden';
                }
            });

            transitionTrigger.addEventListener('mouseenter', function () {
                transition.style.visibility = 'visible';
            });

            transitionTrigger.addEventListener('mouseleave', function () {
                if (!transition.matches(':hover')) {
                    transition.style.visibility = 'hidden';
                }
            });

            transition.addEventListener('mouseleave', function () {
                transition.style.visibility = 'hidden';
            });



        </script>
        """;

    /// <summary>
    /// Seconds between refreshes; converted to 30000 ms when the timer is created.
    /// </summary>
    private readonly int _refreshTime = 30;
    /// <summary>
    /// Requested page size; the stop test in GetPositions uses the PageSize echoed in the response
    /// instead.
    /// </summary>
    private readonly int PageSize = 100;
    /// <summary>
    /// Static, so only one position load runs at a time across every Map instance, and a timer tick
    /// that overlaps a running load waits rather than interleaving pages with it.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);
    private Timer _timer;
    /// <summary>
    /// Page index for the next request; GetPositions resets it to 0 on exit, so each load starts
    /// again at the first page.
    /// </summary>
    private int CurrentPage;

    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree and null until the first render has
    /// run.
    /// </summary>
    private BaseMap BaseMap { get; set; }

    [Inject] private IDynamicUserSettings<UserSettings> DynamicUserSettings { get; set; }
    /// <summary>
    /// Null until a layer is first added; ClearSources tolerates that with a null-conditional call.
    /// </summary>
    private List<string> FilterItems { get; set; }
    [Inject] private ILocalizationService LocalizationService { get; set; }
    private ResourceMarkerInfo MarkerInfo { get; set; }
    [Inject] private IResourceService ResourceService { get; set; }
    [Inject] private ILogger<Map> Logger { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // BaseMap is only captured during rendering, so markers can be added only after the first
        // render.
        if (firstRender)
        {
            await GetPositions();
            // Created after the first load has finished, so the first tick comes 30 seconds after
            // that load.
            _timer = new Timer(TimeSpan.FromSeconds(_refreshTime).TotalMilliseconds);
            // The handler runs on a System.Timers thread, outside the component's render context,
            // and AutoReset fires it every interval until Dispose. A failed refresh is logged, as
            // nothing awaits this handler, and the next tick tries again.
            _timer.Elapsed += async (sender, e) =>
            {
                try { await GetPositions(); }
                catch (Exception ex) { Logger.LogError(ex, "Refreshing the resource positions failed"); }
            };
            _timer.AutoReset = true;
            _timer.Enabled = true;
        }
    }

    /// <summary>
    /// _timer is null if the component is disposed before its first render, hence the
    /// null-conditional calls.
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
        _timer?.Stop();
        _timer?.Dispose();
    }

    private void ChangeLayer(KnownTileSource source)
    {
        BaseMap.ChangeMapLayer(source);
    }

    /// <summary>
    /// Called when ActiveFilterItemSmall removes all sources. It clears the existing list in place,
    /// so the instance the children hold becomes empty; the EventCallback re-renders this component
    /// afterwards.
    /// </summary>
    private void ClearSources()
    {
        BaseMap.RemoveFeatureLayers();
        FilterItems?.Clear();
    }

    /// <summary>
    /// Loads all resource positions page by page and adds them to the map as markers, holding the
    /// shared semaphore for the whole load.
    /// </summary>
    private async Task GetPositions()
    {
        await SemaphoreSlim.WaitAsync();
        var positionsLoaded = false;
        try
        {
            while (!positionsLoaded)
            {
                var result = await ResourceService.GetResourcePosition(CurrentPage, PageSize);
                // A null response, or one with no items, ends the load; markers from earlier pages
                // stay on the map.
                if (result == null || result.Items?.Count is null or 0)
                {
                    Logger.LogInformation("PositionResponse is empty");
                    return;
                }

                // Items whose Position equals Point.Empty are dropped before the markers are
                // added.
                var positionsResult = result.Items
                    .Where(x => x.Position != Point.Empty)
                    .ToList();
                await BaseMap.AddMarkers(positionsResult);
                // Stops once CurrentPage equals the page count. For example, TotalItems 250 with
                // PageSize 100 gives ceil(2.5) = 3; until then, the next request asks for the page
                // after the one the response reports.
                if (CurrentPage != (int)Math.Ceiling((double)result.TotalItems / result.PageSize))
                    CurrentPage = result.CurrentPage + 1;
                else
                    positionsLoaded = true;
            }
        }
        finally
        {
            // Runs on every exit, including the early return and exceptions, so the semaphore is
            // never left held and the next load starts at page 0.
            CurrentPage = 0;
            SemaphoreSlim.Release();
        }
    }

    /// <summary>
    /// Triggered by a marker click in BaseMap. The response is assigned before InitializePopup so
    /// the popup shows the clicked resource.
    /// </summary>
    private async Task OpenResourceInfo(ResourcePositionResponse positionResponse)
    {
        MarkerInfo.PositionResponse = positionResponse;
        await MarkerInfo.InitializePopup();
    }

    /// <summary>
    /// Triggered by MapFilters with the new filter list, GeoJSON text and city. The layer is added
    /// first, so if that throws, FilterItems keeps its previous list.
    /// </summary>
    private async Task SetFilterItems(List<string> filterItems, string geojson, string city)
    {
        await BaseMap.AddFeatureLayer(geojson, city);
        FilterItems = filterItems;
    }

    /// <summary>
    /// Reset recenters the map through SetCenter; any other unlisted value does nothing.
    /// </summary>
    private void SetZoom(ZoomActions action)
    {
        switch (action)
        {
            case ZoomActions.Increase:
                BaseMap.ZoomIn();
                break;
            case ZoomActions.Decrease:
                BaseMap.ZoomOut();
                break;
            case ZoomActions.Reset:
                BaseMap.SetCenter();
                break;
        }
    }

    /// <summary>
    /// Triggered by ActiveFilterItem when one source is removed: drops that feature layer by name
    /// and adopts the list the child sends.
    /// </summary>
    private void UpdateFilterItems(List<string> filterItems, string RemovedItemName)
    {
        BaseMap.RemoveFeatureLayer(RemovedItemName);
        FilterItems = filterItems;
    }

    /// <summary>
    /// Sequence numbers are constant literals so the renderer's diff can match frames between
    /// renders; keep them unique and increasing when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "morema-map-container");
        builder.AddAttribute(2, "class", " morema-map-container");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "unselectable full-height");
        builder.AddAttribute(6, CssScope);
        // Marker clicks are routed to OpenResourceInfo, and the capture supplies the BaseMap
        // instance the other handlers call.
        builder.OpenComponent<BaseMap>(7);
        builder.AddComponentParameter(8, "OnMarkerClick",
            EventCallback.Factory.Create<ResourcePositionResponse>(this, OpenResourceInfo));
        builder.AddComponentReferenceCapture(9, value => BaseMap = (BaseMap)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "id", "map-setting-container");
        builder.AddAttribute(12, "class", "map-setting-container");
        builder.AddAttribute(13, CssScope);

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "active-filter-items");
        builder.AddAttribute(16, CssScope);
        builder.OpenComponent<ActiveFilterItem>(17);
        builder.AddComponentParameter(18, "OnSourceRemoved",
            EventCallback.Factory.Create<(List<string>, string)>(this, e => UpdateFilterItems(e.Item1, e.Item2)));
        // Both filter components get the same list reference.
        builder.AddComponentParameter(19, "ActiveFilterItems", FilterItems);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "active-filter-items-small mb-1");
        builder.AddAttribute(22, CssScope);
        builder.OpenComponent<ActiveFilterItemSmall>(23);
        builder.AddComponentParameter(24, "OnSourcesRemoved", EventCallback.Factory.Create(this, ClearSources));
        builder.AddComponentParameter(25, "ActiveFilterItems", FilterItems);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "parent-div unselectable");
        builder.AddAttribute(28, CssScope);

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class",
            "morema-map-filters-hovericon morema-filters d-flex justify-content-center transition-trigger shadow mb-1 bg-body rounded morema-map-filters-hovericon-effect");
        builder.AddAttribute(31, CssScope);
        builder.OpenElement(32, "a");
        builder.AddAttribute(33, CssScope);
        builder.OpenElement(34, "img");
        builder.AddAttribute(35, "id", "map-filter-hovericon");
        builder.AddAttribute(36, "src", "media/default_map.png");
        builder.AddAttribute(37, "class", "img-fluid hovericon-image-brightness");
        builder.AddAttribute(38, "height", "100");
        builder.AddAttribute(39, "alt", (string)LocalizationService["map.filter.icon.alttext"]);
        builder.AddAttribute(40, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(41,
            "\n                    <i class=\"fa-solid fa-layer-group hovericon-image-layericon\" b-ylmau46jdq></i>\n                    ");
        builder.OpenElement(42, "span");
        builder.AddAttribute(43, "id", "map-filter-hovericon-text");
        builder.AddAttribute(44, "class", "hovericon-image-layericon-text");
        builder.AddAttribute(45, CssScope);
        builder.AddContent(46, (string)LocalizationService["map.filter.icon.text"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class",
            "d-inline-flex flex-md-row flex-column-reverse device-response transition morema-map-filters-container morema-filters shadow mb-1 bg-body rounded");
        builder.AddAttribute(49, CssScope);
        builder.OpenComponent<MapLayers>(50);
        builder.AddComponentParameter(51, "OnLayerChanged",
            EventCallback.Factory.Create<KnownTileSource>(this, ChangeLayer));
        builder.CloseComponent();
        // Read on every render; when the setting is off, neither the divider nor MapFilters is
        // rendered, so SetFilterItems is never invoked.
        if (DynamicUserSettings.Value.EnableMunicipalityLayer)
        {
            builder.AddMarkupContent(52, "<div class=\"divider align-self-center\" b-ylmau46jdq></div>\n                    ");
            builder.OpenComponent<MapFilters>(53);
            builder.AddComponentParameter(54, "OnLayerAdded",
                EventCallback.Factory.Create<(List<string>, string, string)>(this,
                    e => SetFilterItems(e.Item1, e.Item2, e.Item3)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<ZoomControl>(55);
        builder.AddComponentParameter(56, "OnZoomChanged", EventCallback.Factory.Create<ZoomActions>(this, SetZoom));
        builder.CloseComponent();
        builder.CloseElement();

        // The capture fills MarkerInfo, which OpenResourceInfo needs before any marker click can
        // show a popup.
        builder.OpenComponent<ResourceMarkerInfo>(57);
        builder.AddComponentReferenceCapture(58, value => MarkerInfo = (ResourceMarkerInfo)value);
        builder.CloseComponent();
        builder.CloseElement();

        // Emitted after every element it queries so that querySelector can find them.
        builder.AddMarkupContent(59, HoverScript);
    }
}
