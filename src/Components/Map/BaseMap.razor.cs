/*
 * Hosts a Mapsui map in a Blazor component and gives its parent methods to change what the map
 * shows and where it looks. BuildRenderTree captures the MapControl, and the first
 * OnAfterRenderAsync then sets up the base tile layer, the zoom limits, the click handler and the
 * font. After that it raises OnRendered, so the parent can start calling methods such as
 * AddMarkers or AddFeatureLayer. Every method works through the shared MapControl.Map and finds
 * its layers by fixed names. Base tiles are kept at index 0, and added overlays are moved to the
 * end of the layer list so they draw on top.
 */
using BruTile.Predefined;
using Mapsui;
using Mapsui.Projections;
using Mapsui.Layers;
using Mapsui.Tiling;
using Mapsui.Tiling.Fetcher;
using Mapsui.Tiling.Layers;
using Mapsui.Providers;
using Mapsui.UI.Blazor;
using Mapsui.Animations;
using Mapsui.Extensions;
using Mapsui.Manipulations;
using Mapsui.Nts.Providers;
using Mapsui.Rendering;
using Mapsui.Styles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using NetTopologySuite.Geometries;
using Color = Mapsui.Styles.Color;
using Pelravel.Services.MoremaWebApi.Client;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Services.Settings;
using Pelravel.Web.Morema.Shared.Options;
using Microsoft.Extensions.Options;
using Pelravel.Services.MoremaWebApi.Models;
using System.Collections.Generic;
using Pelravel.Web.Morema.Shared.Models;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Svg.Skia;
using Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

namespace Pelravel.Web.Morema.Client.Components.Map
{
    public class BaseMap : ComponentBase
    {
        /// <summary>
        /// Only the first ChangeMapLayer call takes its centre from user settings; later calls keep
        /// the current view centre.
        /// </summary>
        private bool _firstInit = true;
        private const string MapLayerName = "MapLayer";
        private const string PinsLayerName = "Pins";
        /// <summary>
        /// Index into the navigator's resolution list for the default zoom used by SetCenter,
        /// ChangeMapLayer and AddFeatureLayer; the lists must have more than 10 entries.
        /// </summary>
        private const int ResolutionLevel = 10;
        /// <summary>
        /// Used with MinZoom as indexes into the resolution list in OnAfterRenderAsync, limiting
        /// zoom to resolutions between entries 4 and 18.
        /// </summary>
        private const int MaxZoom = 4;
        private const int MinZoom = 18;
        private const string LineLayername = "LineStringLayer";
        private const string PointLayername = "PointLayer";
        private const string PolygonLayername = "PolygonLayer";

        /// <summary>
        /// Set by the component reference capture in BuildRenderTree, so it is null until the first
        /// render completes.
        /// </summary>
        public MapControl MapControl { get; set; }
        [Inject] private ILogger<BaseMap> Logger { get; set; }
        [Inject] private IDynamicUserSettings<UserSettings> DynamicUserSettings { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private IOptions<Keys> Keys { get; set; }
        [Inject] private IMapService MapService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IResourceService ResourceService { get; set; }

        /// <summary>
        /// Reads a GeoJSON string as lon/lat (EPSG:4326) and adds it as a filled, orange-outlined
        /// layer named bordername. The layer is wrapped in a RasterizingTileLayer so it is drawn as
        /// tiles. The view is then animated to a centre point taken from the data.
        /// </summary>
        public async Task AddFeatureLayer(string geoJson, string bordername)
        {
            GeoJsonProvider boundaryFeatureCollection = new GeoJsonProvider(geoJson) { CRS = "EPSG:4326" };
            Mapsui.Layers.Layer layer = new(bordername ) {
                Enabled = true,
                Style = new VectorStyle
                    {
                        Fill = new Mapsui.Styles.Brush(new Color(150, 150, 30, 128)),
                        Outline = new Mapsui.Styles.Pen
                        {
                            Color = Mapsui.Styles.Color.Orange,
                            Width = 2,
                            PenStyle = PenStyle.Solid,
                            PenStrokeCap = PenStrokeCap.Round
                        }
                    }
            };
            layer.DataSource = boundaryFeatureCollection;

            MapControl.Map.Layers.Add(new RasterizingTileLayer(layer));

            // Fetches the features over the layer's whole extent at resolution entry 10, or 0 when
            // the layer has no resolutions, only to read the centre attributes below.
            IEnumerable<IFeature> features =  await boundaryFeatureCollection.GetFeaturesAsync(
                                    new FetchInfo(new MSection(layer.Extent,
                                    layer.Resolutions.Count > 0 ? layer.Resolutions[ResolutionLevel] : 0d), "EPSG:4326"));

            // The centre stays at 0,0 unless the first feature carries both visueltcenter_x and
            // visueltcenter_y, which are parsed as longitude and latitude.
            double coordX = 0;
            double coordY = 0;
            if (null != features.First()["visueltcenter_x"] && null != features.First()["visueltcenter_y"])
            {
                coordX = double.Parse(features.First()["visueltcenter_x"].ToString() ?? "0.0");
                coordY = double.Parse(features.First()["visueltcenter_y"].ToString() ?? "0.0");
            }

            // Projects the lon/lat centre to spherical mercator and zooms to resolution entry 10,
            // or to 0 when the navigator has no resolutions.
            MapControl.Map.Navigator.CenterOnAndZoomTo(
                SphericalMercator.FromLonLat(new MPoint(coordX, coordY)),
                MapControl.Map.Navigator.Resolutions.Count > 0 ? MapControl.Map.Navigator.Resolutions[ResolutionLevel] : 0,
                duration: 3,
                easing: Easing.Linear);

            // The pins layer is moved to the end of the layer list so markers draw above the
            // border layer just added; without a pins layer (none loaded yet, or all removed by
            // RemoveFeatureLayers) there is nothing to move.
            ILayer? markerLayer = MapControl.Map.Layers.FindLayer(PinsLayerName).FirstOrDefault();
            if (markerLayer != null)
                MapControl.Map.Layers.Move(MapControl.Map.Layers.Count, markerLayer);
        }

        /// <summary>
        /// Shows the given resource positions on the single pins layer. The layer is created and
        /// filled on the first call, and later calls update it in place. Before the first render
        /// there is no MapControl, so the call is only logged.
        /// </summary>
        public async Task AddMarkers(List<ResourcePositionResponse> resourcePositions)
        {
            if (MapControl != null)
            {
                // Sets the map CRS to EPSG:4326 on every call.
                MapControl.Map.CRS = "EPSG:4326";
                var pinsLayer = MapControl.Map.Layers.FindLayer(PinsLayerName).Cast<CustomPointLayer>()
                    .FirstOrDefault();
                if (pinsLayer == null)
                {
                    // The layer gets its style from MapService and is flagged IsMapInfoLayer,
                    // which is what MapOnInfo filters on to detect marker clicks.
                    var layer = new CustomPointLayer(PinsLayerName, MapService)
                    {
                        Style = await MapService.CreateAssetStyle(),
                        IsMapInfoLayer = true
                    };

                    layer.UpdateMap(resourcePositions);
                    MapControl.Map.Layers.Add(layer);
                    // Moving the new layer to the end of the list draws the markers above the base
                    // tiles and any existing overlays.
                    MapControl.Map.Layers.Move(MapControl.Map.Layers.Count, layer);
                }
                else
                {
                    pinsLayer.UpdateMap(resourcePositions);
                }
            }
            else
            {
                Logger.LogInformation("Map is not initialized yet");
            }
        }

        /// <summary>
        /// Replaces the base tile layer with one built from the given known source, using the
        /// AzureMap key from options. It then picks a centre for the view.
        /// </summary>
        public void ChangeMapLayer(KnownTileSource source)
        {
            // Removes every layer whose name contains MapLayer, so an earlier base layer is
            // dropped before the new one is added.
            MapControl.Map.Layers.Remove(x => x.Name.Contains(MapLayerName));

            var tileLayer = new TileLayer(KnownTileSources.Create(source, Keys.Value.AzureMap), dataFetchStrategy: new DataFetchStrategy(int.MaxValue)) { Name = MapLayerName };

            MapControl.Map.Layers.Add(tileLayer);
            // Index 0 draws the tiles beneath every overlay layer.
            MapControl.Map.Layers.Move(0, tileLayer);
            MapControl.Map.Refresh();

            double coordX = 0;
            double coordY = 0;

            if (_firstInit)
            {
                // Settings hold longitude at index 0 and latitude at index 1, as FromLonLat below
                // expects.
                coordX = DynamicUserSettings.Value.MapCenterCoords[0];
                coordY = DynamicUserSettings.Value.MapCenterCoords[1];
                _firstInit = false;
            }
            else
            {
                // The viewport centre is in map coordinates, so it is turned back into lon/lat for
                // the FromLonLat below, the same as the values from user settings.
                (coordX, coordY) = SphericalMercator.ToLonLat(MapControl.Map.Navigator.Viewport.CenterX, MapControl.Map.Navigator.Viewport.CenterY);
            }

            // The start view (Mapsui 4's Home, run once when the viewport was first sized): the
            // centre chosen above at ResolutionLevel over a 3 ms linear animation. 5.1 postpones
            // navigator calls made before the viewport has a size, so it is only set until then.
            if (!MapControl.Map.Navigator.Viewport.HasSize())
                MapControl.Map.Navigator.CenterOnAndZoomTo(
                                        SphericalMercator.FromLonLat(new MPoint(coordX, coordY)),
                                        MapControl.Map.Navigator.Resolutions[ResolutionLevel],
                                        duration: 3,
                                        easing: Easing.Linear
                                        );

            MapControl.Map.BackColor = Color.FromString("#FFFFFF");
        }

        /// <summary>
        /// Removes a single layer added by AddFeatureLayer, matched by its exact name.
        /// </summary>
        public void RemoveFeatureLayer(string borderName)
        {
            MapControl.Map.Layers.Remove(x => x.Name == borderName);
        }

        public void RemoveFeatureLayers()
        {
            // Keeps only layers named exactly MapLayer, so pins, feature, line, point and polygon
            // layers are all removed.
            MapControl.Map.Layers.Remove(x => x.Name != MapLayerName);
            MapControl.Map.Refresh();
        }


        /// <summary>
        /// Runs setup once, on the first render, because only then has the reference capture set
        /// MapControl.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The base layer is added before the zoom bounds are set, and the bounds read the
                // navigator's resolution list.
                ChangeMapLayer(KnownTileSource.OpenStreetMap);

                // Resolution entry 18 is the most zoomed-in limit and entry 4 the most zoomed-out,
                // so the user can zoom only between those levels.
                MapControl.Map.Navigator.OverrideZoomBounds = new MMinMax(MapControl.Map.Navigator.Resolutions[MinZoom], MapControl.Map.Navigator.Resolutions[MaxZoom]);
                MapControl.Map.Info += MapOnInfo;
                await MapService.AddFont(MapControl.Renderer);
                // Raised last, so the parent's handler finds the map, the click handling and the
                // font all in place.
                await OnRendered.InvokeAsync();
            }
        }

        [Parameter]
        public EventCallback<ResourcePositionResponse> OnMarkerClick { get; set; }
        [Parameter]
        public EventCallback OnRendered { get; set; }

        /// <summary>
        /// Handles a map click by looking only at layers that are CustomPointLayer with
        /// IsMapInfoLayer set. When a feature is hit, it is cast to CustomPointFeature and its
        /// resource position is passed to OnMarkerClick.
        /// </summary>
        private async void MapOnInfo(object? sender, MapInfoEventArgs? e)
        {
            Logger.LogInformation("Marker click start");
            var mapInfo = e?.GetMapInfo(e.Map.Layers.Where(x => x is CustomPointLayer { IsMapInfoLayer: true }));
            if (mapInfo != null && mapInfo?.Feature != null)
            {
                var feature = (CustomPointFeature)mapInfo.Feature;
                var res = feature.ResourcePositionResponse;
                Logger.LogInformation("Marker popup invoked");
                await OnMarkerClick.InvokeAsync(res);
                Logger.LogInformation("Marker popup invocation done");
            }
            Logger.LogInformation("Marker click end");
        }

        /// <summary>
        /// Doubles the zoom toward the clicked pixel. Halving the resolution turns, for example,
        /// 100 map units per pixel into 50, animated over 500 with a cubic ease-out. Nothing
        /// happens until MapControl is set.
        /// </summary>
        private void OnDoubleClick(MouseEventArgs e)
        {
            if (MapControl != null)
            {
                var zoomResolution = MapControl.Map.Navigator.Viewport.Resolution * 0.5;
                MapControl.Map.Navigator.ZoomTo(zoomResolution, new ScreenPosition(e.OffsetX, e.OffsetY), 500, Easing.CubicOut);
            }
        }

        public void ZoomIn() => MapControl?.Map.Navigator.ZoomIn(-1, Easing.Linear);

        public void ZoomOut() => MapControl?.Map.Navigator.ZoomOut(-1, Easing.Linear);

        /// <summary>
        /// Returns to the settings centre at resolution entry 10, the same start view that
        /// ChangeMapLayer uses on first load.
        /// </summary>
        public void SetCenter()
        {
            // Zoom to default view
            var coordX = DynamicUserSettings.Value.MapCenterCoords[0];
            var coordY = DynamicUserSettings.Value.MapCenterCoords[1];

            MapControl?.Map.Navigator.CenterOnAndZoomTo(
                                        SphericalMercator.FromLonLat(new MPoint(coordX, coordY)),
                                        MapControl.Map.Navigator.Resolutions[ResolutionLevel],
                                        duration: 3,
                                        easing: Easing.Linear
                                        );
        }

        /// <summary>
        /// Draws the route as a line in a layer named LineStringLayer. The layer is replaced when
        /// overwrite is requested or none exists; otherwise a new line feature is appended to the
        /// existing one. Points are lon/lat.
        /// </summary>
        public void AddLineStringLayer(List<MPoint> tripLogRouteCoords, bool overwriteExistingLayer = false) {
            try {
                MemoryLayer l;
                if ((overwriteExistingLayer || (MapControl.Map.Layers.FindLayer(LineLayername).ToList().Count == 0))) {
                    // Removing first ensures that only one layer carries this name when
                    // overwriting.
                    MapControl.Map.Layers.Remove(x => x.Name == LineLayername);
                    var memoryLayer = new MemoryLayer {
                        Features = new[] {
                                new Mapsui.Nts.GeometryFeature {
                                    // NetTopologySuite rejects a line of exactly one coordinate,
                                    // and the catch below logs that failure.
                                    Geometry = new LineString(tripLogRouteCoords.Select(x => new Coordinate(SphericalMercator.FromLonLat(x).X,SphericalMercator.FromLonLat(x).Y)).ToArray())
                                }
                            },
                        Name = LineLayername,
                        Style = new VectorStyle {
                            Fill = null,
                            Outline = null,
                            Line = new Mapsui.Styles.Pen(Color.OrangeRed, 4)
                        }
                    };
                    MapControl.Map.Layers.Add(memoryLayer);
                    l = memoryLayer;
                }
                else {
                    l = (MemoryLayer)MapControl.Map.Layers.FindLayer(LineLayername).First();
                    // Append yields a new sequence, which is assigned back so the earlier lines
                    // stay and the new one is added.
                    l.Features = l.Features.Append(new Mapsui.Nts.GeometryFeature { Geometry = new LineString(tripLogRouteCoords.Select(x => new Coordinate(SphericalMercator.FromLonLat(x).X, SphericalMercator.FromLonLat(x).Y)).ToArray()) });
                }

                // Runs for both branches, so the map moves to the whole layer, including
                // previously appended features.
                CenterMapOnLayer(l);
            }
            catch (Exception ex) {
                // Any failure, including in CenterMapOnLayer, is logged and not rethrown; a layer
                // already added before the failure stays on the map.
                Logger.LogError(ex, "Couldn't draw line, due to following: {Exception}", ex.Message);
            }
        }

        /// <summary>
        /// Draws points in a layer named PointLayer as small orange-red symbols with a white
        /// outline at half scale.
        /// </summary>
        public void AddPointLayer(List<MPoint> points, bool overwriteExistingLayer = false) {
            try {
                MemoryLayer l;
                // Same as AddLineStringLayer: a new layer when asked to overwrite or when none
                // exists, otherwise the points are appended to it.
                if ((overwriteExistingLayer || (MapControl.Map.Layers.FindLayer(PointLayername).ToList().Count == 0))) {
                    MapControl.Map.Layers.Remove(x => x.Name == PointLayername);
                    var memoryLayer = new MemoryLayer {
                        // Each point is given as lon/lat and projected to spherical mercator.
                        Features = points.Select(x => new PointFeature(SphericalMercator.FromLonLat(x))).ToList(),
                        Name = PointLayername,
                        Style = new SymbolStyle {
                            Fill = new Mapsui.Styles.Brush(Color.OrangeRed),
                            Outline = new Mapsui.Styles.Pen(Color.White, 2),
                            SymbolScale = 0.5
                        }
                    };
                    MapControl.Map.Layers.Add(memoryLayer);
                    l = memoryLayer;
                }
                else {
                    l = (MemoryLayer)MapControl.Map.Layers.FindLayer(PointLayername).First();
                    // ToList materialises the combined features, so the layer holds a concrete
                    // list rather than a deferred query.
                    l.Features = l.Features.Concat(points.Select(x => new PointFeature(SphericalMercator.FromLonLat(x)))).ToList();
                }

                CenterMapOnLayer(l);
            }
            catch (Exception ex) {
                Logger.LogError(ex, "Couldn't draw points, due to following: {Exception}", ex.Message);
            }
        }

        /// <summary>
        /// Draws each ring as a separate semi-transparent orange-red polygon in a layer named
        /// PolygonLayer, with the same overwrite-or-append rule as the line and point layers.
        /// </summary>
        public void AddPolygonLayer(List<List<MPoint>> polygonRings, bool overwriteExistingLayer = false) {
            try {
                MemoryLayer l;
                if ((overwriteExistingLayer || (MapControl.Map.Layers.FindLayer(PolygonLayername).ToList().Count == 0))) {
                    MapControl.Map.Layers.Remove(x => x.Name == PolygonLayername);
                    var memoryLayer = new MemoryLayer {
                        // Each ring becomes its own polygon; a ring that is not closed ends in the
                        // catch below.
                        Features = polygonRings.Select(ToPolygonFeature).ToList(),
                        Name = PolygonLayername,
                        Style = new VectorStyle {
                            Fill = new Mapsui.Styles.Brush(new Color(255, 69, 0, 64)),
                            Outline = new Mapsui.Styles.Pen(Color.OrangeRed, 2),
                            Line = null
                        }
                    };
                    MapControl.Map.Layers.Add(memoryLayer);
                    l = memoryLayer;
                }
                else {
                    l = (MemoryLayer)MapControl.Map.Layers.FindLayer(PolygonLayername).First();
                    l.Features = l.Features.Concat(polygonRings.Select(ToPolygonFeature)).ToList();
                }

                CenterMapOnLayer(l);
            }
            catch (Exception ex) {
                Logger.LogError(ex, "Couldn't draw polygon, due to following: {Exception}", ex.Message);
            }
        }

        /// <summary>
        /// Projects each lon/lat point to spherical mercator and builds a shell with no holes. A
        /// triangle needs four points with the first repeated at the end, for example A, B, C, A.
        /// </summary>
        private static IFeature ToPolygonFeature(List<MPoint> ring) =>
            new Mapsui.Nts.GeometryFeature {
                Geometry = new Polygon(new LinearRing(ring.Select(x => new Coordinate(SphericalMercator.FromLonLat(x).X, SphericalMercator.FromLonLat(x).Y)).ToArray()))
            };

        /// <summary>
        /// Moves the layer to the last index so it draws on top, then centres on the middle of its
        /// extent at a fixed resolution of 20 map units per pixel, without animation.
        /// </summary>
        private void CenterMapOnLayer(ILayer layer) {
            MapControl.Map.Layers.Move(index: MapControl.Map.Layers.Count - 1, layer: layer);
            MapControl.Map.Navigator.CenterOnAndZoomTo(layer.Extent.Centroid, 20, easing: null);
        }

        /// <summary>
        /// Renders a div with the double-click handler that wraps the MapControlComponent, and
        /// captures the component into MapControl. The inline style makes the container, its inner
        /// div and the canvas fill all the available space.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDoubleClick));
            builder.AddAttribute(2, "class", "canvas-container");
            builder.OpenComponent<MapControlComponent>(3);
            builder.AddComponentReferenceCapture(4, value => MapControl = (MapControlComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n");
            builder.AddMarkupContent(6, "<style>/* Weirdly enough I can't move this style, or it just doesn't want to work. */\n\n    .canvas-container{\n        width: 100%;\n        height: 100%;    \n    }\n    .canvas-container > div {\n        width: 100%;\n        height: 100%;\n    }\n\n    .canvas-container > div > canvas {\n        width: 100%;\n        height: 100%;\n    }\n</style>");
        }
    }
}
