/*
 * Tests of map parts that draw with SkiaSharp: fonts loaded from the host into the label font
 * cache, the pin layer, callout rendering, and a border layer. Font bytes come through `FakeApi`.
 * A test copies an installed typeface into a byte array and serves it at the BebasNeue address,
 * with an empty array at the SourceSans address. `MapService.AddFont` is run on a `MapRenderer`
 * before anything is drawn. The pin test then renders the layer to a PNG and samples one pixel to
 * show that the callout was drawn.
 */
using Bunit;
using Mapsui;
using Mapsui.Projections;
using Mapsui.Rendering.Skia;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using Pelravel.Web.Morema.Client.Components.Map;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;
using SkiaSharp;
using Topten.RichTextKit;
using Xunit;

namespace Morema.Tests;

/// <summary>
/// The map steps that need SkiaSharp's native library, which runs here but not in the browser.
/// </summary>
public class MapTests : BunitContext
{
    [Fact]
    public async Task Fonts_load_into_the_label_cache_and_the_callout_renderer_is_registered()
    {
        // A font this machine has stands in for BebasNeue; SourceSans is the blank file the web root ships.
        using var source = SKFontManager.Default.FontFamilies.Select(SKTypeface.FromFamilyName).First(x => x.FamilyName != SKTypeface.Default.FamilyName);
        // Skipping the default family lets a loaded font be told apart from the fallback.
        using var data = source.OpenStream();
        var font = new byte[data.Length];
        // The font's bytes are read from the typeface stream into a buffer of the stream's length.
        data.Read(font, font.Length);
        var api = this.AddClient(r => r switch
        {
            "GET /fonts/BebasNeue/BebasNeue-Regular.ttf" => font,
            "GET /fonts/SourceSans/SourceSans3-VariableFont_wght.ttf" => Array.Empty<byte>(),
            _ => null
        });
        var renderer = new MapRenderer();

        // `AddFont` fetches both font files and registers the callout renderer on the given
        // renderer.
        await this.Get<IMapService>().AddFont(renderer);

        // Looks up a family through RichTextKit's default font mapper, which the loaded fonts are
        // expected to answer.
        SKTypeface Typeface(string family) => FontMapper.Default.TypefaceFromStyle(new Topten.RichTextKit.Style { FontFamily = family }, false);
        // The lookup ignores case: "bebasneue" finds the font loaded for BebasNeue.
        Assert.Equal(source.FamilyName, Typeface("bebasneue").FamilyName);
        Assert.Equal(source.FamilyName, Typeface("Arial").FamilyName); // an unknown family takes the first loaded font
        // The empty SourceSans file gives no font of its own, so the default typeface is returned.
        Assert.Equal(SKTypeface.Default.FamilyName, Typeface("SourceSans").FamilyName);
        Assert.True(renderer.TryGetStyleRenderer(typeof(CustomCalloutStyle), out var callout) && callout is CustomCalloutRenderer);
    }

    [Fact]
    public async Task Pins_are_added_once_and_moved_in_place_then_drawn_with_their_callout()
    {
        // Every request gets an empty body, so no font is loaded.
        this.AddClient(_ => Array.Empty<byte>());
        var maps = this.Get<IMapService>();
        var renderer = new MapRenderer();
        await maps.AddFont(renderer);
        var layer = new CustomPointLayer("Pins", maps);
        var id = Guid.NewGuid();

        // The first update creates the pin with a name and one extra field.
        layer.UpdateMap([new() { Id = id, Name = "Bil 1", Position = new Point(10, 56), Fields = new() { ["Fører"] = "Ann" } }]);
        var pin = Assert.Single(layer.Features.Values);
        var point = pin.Point;
        // The same id arrives with a new name and position and no fields.
        layer.UpdateMap([new() { Id = id, Name = "Bil 2", Position = new Point(10.5, 56.5) }]);

        // The same feature and the same point object remain, so the pin was moved in place.
        Assert.Same(pin, Assert.Single(layer.Features.Values));
        Assert.Same(point, pin.Point);
        // The stored position is the longitude and latitude converted to spherical mercator.
        Assert.Equal(SphericalMercator.FromLonLat(10.5, 56.5), (pin.Point.X, pin.Point.Y));
        Assert.Equal("Bil 2", pin["Name"]);
        // The detail content is rebuilt from the latest item, so only Name remains.
        Assert.Equal(new Dictionary<string, string> { ["Name"] = "Bil 2" }, pin["MapDetailViewContent"]);
        var callout = Assert.IsType<CustomCalloutStyle>(pin.Styles.Last());
        Assert.IsType<LabelStyle>(pin.Styles.First());
        // The update marks the callout for redrawing, and rendering clears the mark.
        Assert.True(callout.Invalidated);

        // The callout is enabled so that it is drawn.
        callout.Enabled = true;
        // The 400 by 400 viewport is centred on the pin with resolution 10 and no rotation, so the
        // pin sits at pixel (200, 200) and pixel (200, 120) is 80 pixels above it.
        using var png = ((Mapsui.Rendering.IMapRenderer)renderer).RenderToBitmapStream(
            new Viewport(pin.Point.X, pin.Point.Y, 10, 0, 400, 400), [layer], new Mapsui.Rendering.RenderService(), Color.White);
        Assert.False(callout.Invalidated);
        using var bitmap = SKBitmap.Decode(png.ToArray());
        Assert.NotEqual(SKColors.White, bitmap.GetPixel(200, 120)); // inside the balloon above the pin
    }

    [Fact]
    public void A_typeface_asked_for_by_family_is_fetched_from_the_host_or_made_by_the_caller()
    {
        using var source = SKFontManager.Default.FontFamilies.Select(SKTypeface.FromFamilyName).First(x => x.FamilyName != SKTypeface.Default.FamilyName);
        using var data = source.OpenStream();
        var font = new byte[data.Length];
        data.Read(font, font.Length);
        var api = this.AddClient(r => r == "GET /fonts/BebasNeue/BebasNeue-Regular.ttf" ? font : null);
        // The cache is built straight over the fake client, without the map service.
        var cache = new CustomFontLabelCache(api.Client());

        // The typeface fetched from the host wins over the factory's default.
        Assert.Equal(source.FamilyName, cache.GetOrCreateTypeface(new Font { FontFamily = "BebasNeue" }, _ => SKTypeface.Default).FamilyName);

        // A family the stream overload cannot read is left to the caller's factory.
        var arial = new Font { FontFamily = "Arial" };
        cache.GetOrCreateTypeface(arial, new MemoryStream());
        // The factory's typeface instance is returned as it is.
        Assert.Same(SKTypeface.Default, cache.GetOrCreateTypeface(arial, _ => SKTypeface.Default));
    }

    [Fact]
    public async Task A_municipality_border_is_added_while_the_map_has_no_pins()
    {
        this.AddClient(_ => Array.Empty<byte>());
        // A base map rendered with no pins added.
        var rendered = Render<BaseMap>();
        var map = rendered.Instance;
        // One polygon, with its centre given in the feature's properties.
        const string border = """
            {"type":"FeatureCollection","features":[{"type":"Feature","properties":{"visueltcenter_x":10,"visueltcenter_y":56},
              "geometry":{"type":"Polygon","coordinates":[[[10,56],[10.1,56],[10.1,56.1],[10,56]]]}}]}
            """;

        // Runs on the renderer's dispatcher, as component code would.
        await rendered.InvokeAsync(() => map.AddFeatureLayer(border, "Aarhus"));

        // The new layer takes the name it was given.
        Assert.Contains(map.MapControl.Map.Layers, x => x.Name == "Aarhus");
    }
}
