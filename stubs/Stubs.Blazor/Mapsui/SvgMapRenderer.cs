// Part of the stand-in for Mapsui.Blazor (Mapsui.UI.Blazor): a Mapsui IMapRenderer that renders the
// point, line and polygon features of layers as SVG in the viewport's screen coordinates, in place
// of the Skia renderer, whose native library the browser lacks here. It draws no tiles.
using System.Globalization;
using System.Security;
using System.Text;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Manipulations;
using Mapsui.Nts;
using Mapsui.Rendering;
using Mapsui.Styles;
using Mapsui.Widgets;
using NetTopologySuite.Geometries;

namespace Mapsui.UI.Blazor;

/// <summary>
/// Renders features as SVG elements and hit-tests points for map info.
/// </summary>
public class SvgMapRenderer : IMapRenderer
{
    private const double HitRadius = 16;

    /// <summary>
    /// The SVG elements of the visible layers' features: a labelled circle per point, a path per
    /// line or polygon.
    /// </summary>
    public string ToSvg(Viewport viewport, IEnumerable<ILayer> layers)
    {
        var svg = new StringBuilder();
        foreach (var layer in layers.Where(l => IsVisible(l, viewport)).ToList())
        {
            foreach (var feature in layer.GetFeatures(viewport.ToExtent(), viewport.Resolution).ToList())
            {
                var styles = feature.Styles.Append(layer.Style).ToList();
                if (PointOf(feature) is { } point)
                    AppendPoint(svg, viewport.WorldToScreen(point), feature["Name"]?.ToString(), styles);
                else if (feature is GeometryFeature { Geometry: { } geometry })
                    AppendGeometry(svg, viewport, geometry, styles.OfType<VectorStyle>().FirstOrDefault());
            }
        }
        return svg.ToString();
    }

    /// <summary>
    /// Appends the SVG elements to the target, a StringBuilder.
    /// </summary>
    public void Render(object target, Viewport viewport, IEnumerable<ILayer> layers, IEnumerable<IWidget> widgets,
        RenderService renderService, Color? background = null, MRect? dirtyRegion = null,
        CoordinateSpace coordinateSpace = CoordinateSpace.World)
    {
        ((StringBuilder)target).Append(ToSvg(viewport, layers));
    }

    /// <summary>
    /// An SVG document of the viewport, whatever format is asked for.
    /// </summary>
    public MemoryStream RenderToBitmapStream(Viewport viewport, IEnumerable<ILayer> layers, RenderService renderService,
        Color? background = null, float pixelDensity = 1, IEnumerable<IWidget>? widgets = null,
        RenderFormat renderFormat = RenderFormat.Png, int quality = 100)
    {
        return new MemoryStream(Encoding.UTF8.GetBytes(
            $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{Format(viewport.Width)}\" height=\"{Format(viewport.Height)}\" " +
            $"style=\"background:{ToCss(background ?? Color.Transparent)}\">{ToSvg(viewport, layers)}</svg>"));
    }

    /// <summary>
    /// The point features of the given layers within HitRadius (plus margin) of the position,
    /// nearest first.
    /// </summary>
    public MapInfo GetMapInfo(ScreenPosition screenPosition, Viewport viewport, IEnumerable<ILayer> layers,
        RenderService renderService, int margin = 0)
    {
        var records = layers.Where(l => IsVisible(l, viewport))
            .SelectMany(l => l.GetFeatures(viewport.ToExtent(), viewport.Resolution).Select(f => (Layer: l, Feature: f, Point: PointOf(f))))
            .Where(x => x.Point != null)
            .Select(x => (x.Layer, x.Feature, Distance: viewport.WorldToScreen(x.Point!).Distance(screenPosition)))
            .Where(x => x.Distance <= HitRadius + margin)
            .OrderBy(x => x.Distance)
            .Select(x => new MapInfoRecord(x.Feature, x.Layer.Style!, x.Layer))
            .ToList();
        return new MapInfo(screenPosition, viewport.ScreenToWorld(screenPosition), viewport.Resolution, records);
    }

    public void UpdateDrawables(Viewport viewport, ILayer layer, RenderService renderService)
    {
    }

    public IDrawable? CreateDrawableForFeature(Viewport viewport, ILayer layer, IFeature feature, IStyle style,
        RenderService renderService) => null;

    public bool TryGetWidgetRenderer(Type widgetType, out IWidgetRenderer? widgetRenderer)
    {
        widgetRenderer = null;
        return false;
    }

    public bool TryGetStyleRenderer(Type styleType, out IStyleRenderer? styleRenderer)
    {
        styleRenderer = null;
        return false;
    }

    private static bool IsVisible(ILayer layer, Viewport viewport) =>
        layer.Enabled && viewport.Resolution >= layer.MinVisible && viewport.Resolution <= layer.MaxVisible;

    private static MPoint? PointOf(IFeature feature) => feature switch
    {
        PointFeature p => p.Point,
        GeometryFeature { Geometry: NetTopologySuite.Geometries.Point g } => new MPoint(g.X, g.Y),
        _ => null
    };

    private static void AppendPoint(StringBuilder svg, ScreenPosition position, string? name, List<IStyle?> styles)
    {
        var color = styles.Select(s => s switch
        {
            VectorStyle v => v.Fill?.Color,
            ImageStyle i => i.Image?.BlendModeColor,
            _ => null
        }).FirstOrDefault(c => c != null) ?? Color.Black;
        svg.Append($"<circle cx=\"{Format(position.X)}\" cy=\"{Format(position.Y)}\" r=\"7\" fill=\"{ToCss(color)}\" stroke=\"white\" stroke-width=\"2\"></circle>");
        if (!string.IsNullOrEmpty(name))
            svg.Append($"<text x=\"{Format(position.X)}\" y=\"{Format(position.Y - 12)}\" text-anchor=\"middle\" " +
                $"style=\"font:bold 13px sans-serif;paint-order:stroke;stroke:white;stroke-width:3px\">{SecurityElement.Escape(name)}</text>");
    }

    /// <summary>
    /// Lines are stroked with the style's Line pen; polygons are filled and outlined.
    /// </summary>
    private static void AppendGeometry(StringBuilder svg, Viewport viewport, Geometry geometry, VectorStyle? style)
    {
        for (var i = 0; i < geometry.NumGeometries; i++)
        {
            var part = geometry.GetGeometryN(i);
            IEnumerable<Geometry> rings = part is Polygon polygon ? polygon.InteriorRings.Prepend(polygon.ExteriorRing) : [part];
            var path = string.Join(" ", rings.Select(ring => "M" + string.Join(" L", ring.Coordinates.Select(c =>
            {
                var p = viewport.WorldToScreen(c.X, c.Y);
                return $"{Format(p.X)} {Format(p.Y)}";
            })) + (part is Polygon ? " Z" : "")));
            var pen = part is Polygon ? style?.Outline : style?.Line ?? style?.Outline;
            var fill = part is Polygon && style?.Fill?.Color is { } color ? ToCss(color) : "none";
            svg.Append($"<path d=\"{path}\" fill=\"{fill}\" stroke=\"{(pen != null ? ToCss(pen.Color) : "none")}\" " +
                $"stroke-width=\"{Format(pen?.Width ?? 0)}\" stroke-linejoin=\"round\"></path>");
        }
    }

    private static string Format(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    public static string ToCss(Color color) => $"rgba({color.R},{color.G},{color.B},{Format(color.A / 255d)})";
}
