/*
 * Prepares Mapsui styling for the resource map. It downloads the two label fonts from the app's
 * own base URI, installs them for text rendering, and builds the pin image, pin label and callout
 * styles for map features. The label style reuses the same Font objects whose typefaces AddFont
 * registers, so AddFont is meant to run before labels are drawn. The pin SVG is fetched once per
 * service instance and reused by every asset style.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using AutoInterfaceAttributes;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Styles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Pelravel.Web.Morema.Client.Components.Map;
using Pelravel.Web.Morema.Client.Consts;
using Topten.RichTextKit;
using Brush = Mapsui.Styles.Brush;
using IStyle = Mapsui.Styles.IStyle;

namespace Pelravel.Web.Morema.Client.Services;

[AutoInterface]
public class MapService : IMapService
{
    private HttpClient _httpClient;
    private NavigationManager _navigationManager;
    /// <summary>
    /// Null until GetDefaultPinId first runs; afterwards it holds the full svg-content image
    /// source.
    /// </summary>
    private string? DefaultPinId { get; set; }
    /// <summary>
    /// Both fonts are created once and shared: AddFont registers typefaces for them, and
    /// CreatePinLabelStyle hands generalFont to every label.
    /// </summary>
    private readonly Font generalFont;
    private readonly Font subFont;

    public MapService(HttpClient httpClient, NavigationManager navigationManager)
    {
        _httpClient = httpClient;
        _navigationManager = navigationManager;
        generalFont = new Font
        {
            FontFamily = "BebasNeue",
            Size = 25,
            Italic = false,
            Bold = true,
        };

        subFont = new Font
        {
            FontFamily = "SourceSans",
            Size = 16,
            Italic = false,
            Bold = true
        };
    }

    public async Task AddFont(IMapRenderer mapRenderer)
    {
        // The cache pairs each Font with the typeface read from its downloaded file. After both
        // loads it becomes FontMapper.Default, a static setting that applies to every map rendered
        // afterwards, not only this renderer.
        var labelCache = new CustomFontLabelCache(_httpClient);
        await using var stream =
            await _httpClient.GetStreamAsync(
                $"{_navigationManager.BaseUri}fonts/BebasNeue/BebasNeue-Regular.ttf");

        // The font file stream is closed when the method ends, through await using.
        labelCache.GetOrCreateTypeface(generalFont, stream);

        await using var streamSubtitle =
            await _httpClient.GetStreamAsync(
                $"{_navigationManager.BaseUri}fonts/SourceSans/SourceSans3-VariableFont_wght.ttf");

        labelCache.GetOrCreateTypeface(subFont, streamSubtitle);

        // 5.1's renderer keeps no label cache: labels find their typeface by font family.

        //wichtig für labels
        FontMapper.Default =
            new CustomFontMapper(labelCache);
        // The callout renderer is only added once, so calling this again keeps an existing
        // registration. The map control gives no renderer in the browser, where Skia cannot run.
        if (mapRenderer != null && !mapRenderer.TryGetStyleRenderer(typeof(CustomCalloutStyle), out _))
        {
            MapRenderer.RegisterStyleRenderer(typeof(CustomCalloutStyle),
                new CustomCalloutRenderer());
        }
    }

    public async Task<IStyle> CreateAssetStyle()
    {
        // The pin image is shifted by half of its own size on the vertical axis only.
        var pinOffset = new RelativeOffset(0, 0.5);

        // SymbolScale 0.08 draws the downloaded SVG at 8% of its size. The image source comes from
        // GetDefaultPinId, so the first call waits for the SVG download.
        var assetStyle = new ImageStyle
        {
            RelativeOffset = pinOffset,
            SymbolScale = 0.08,
            Opacity = 1,
            Enabled = true,
            Image = new Image { Source = await GetDefaultPinId(), BlendModeColor = MapsuiColors.Dark.WithAlpha(255) }
        };
        return assetStyle;
    }

    public CustomCalloutStyle CreateCustomCalloutStyle(CustomPointFeature feature)
    {
        // The callout starts disabled, so it stays hidden until Enabled is set elsewhere. Its
        // title and content fonts use the same family names as the downloaded label fonts, at size
        // 15. Its vertical offset is 1.72 times Mapsui's default symbol height, and text wraps
        // within a width of 400.
        var calloutStyle = new CustomCalloutStyle
        {
           
            BackgroundColor = MapsuiColors.Light,
            ContentFont = new()
            {
                FontFamily = "SourceSans",
                Size = 15,
                Italic = false,
                Bold = false,
            },
            TitleFont = new()
            {
                FontFamily = "BebasNeue",
                Size = 15,
                Italic = false,
                Bold = true,
            },
            TitleFontColor = MapsuiColors.TextDark,
            ContentFontColor = MapsuiColors.TextDark,
            ContentKey = "MapDetailViewContent",
            TitleKey = "Name",
            MaxWidth = 400,
            Enabled = false,
            Offset = new Offset(0, Mapsui.Styles.SymbolStyle.DefaultHeight * 1.72f),
            Type = CalloutType.Single,
            RectRadius = 10,
            ShadowWidth = 1
        };

        

        return  calloutStyle;
    }

    public LabelStyle CreatePinLabelStyle(CustomPointFeature feature)
    {
        // Each label shows the resource's name in generalFont, centred horizontally and aligned at
        // its bottom. A relative offset of -3.6 on the vertical axis moves it away from the pin's
        // anchor point.
        var labelStyle = new LabelStyle
        {
            Text = feature.ResourcePositionResponse.Name,
            BackColor = new Brush(MapsuiColors.Light.WithAlpha(255)),
            HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Center,
            VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Bottom,
            RelativeOffset = new RelativeOffset(0, -3.6),
            BorderThickness = 1,
            Opacity = 1,
            BorderColor = MapsuiColors.Dim.WithAlpha(255),
            Font = generalFont,
        };

        return labelStyle;
    }

    /// <summary>
    /// The SVG is fetched once and kept as an svg-content image source; later calls reuse it.
    /// </summary>
    public async Task<string> GetDefaultPinId()
    {
        if (DefaultPinId == null)
        {
            var uriPin = $"{_navigationManager.BaseUri}media/car-pin-hover.svg";
            var svg = await _httpClient.GetStringAsync(uriPin);
            DefaultPinId = $"svg-content://{svg}";
            return DefaultPinId;
        }

        return DefaultPinId;
    }
}
