/*
 * Draws a callout balloon for a point feature on a Skia canvas. It builds a RichTextKit text block
 * from the feature's title value, then adds one line per pair of its content dictionary. It sizes
 * a rounded rectangle around the measured text plus padding and places it above the point, shifted
 * by the style's offset. It then draws an optional blurred shadow, the background, and the text,
 * each colour scaled by the layer's opacity.
 */
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia.Extensions;
using Mapsui.Rendering.Skia.SkiaStyles;
using Mapsui.Styles;
using SkiaSharp;
using Topten.RichTextKit;

namespace Pelravel.Web.Morema.Client.Components.Map;

/// <summary>
/// Skia renderer for CustomCalloutStyle: a rounded, shadowed balloon above the point, with the title
/// and content laid out by RichTextKit, so the fonts come through FontMapper.Default.
/// </summary>
public class CustomCalloutRenderer : ISkiaStyleRenderer
{
    public bool Draw(SKCanvas canvas, Viewport viewport, ILayer layer, IFeature feature, Mapsui.Styles.IStyle style,
        RenderService renderService, long iteration)
    {
        // The cast throws for any style other than CustomCalloutStyle. Non-point features are
        // skipped, returning false.
        var callout = (CustomCalloutStyle)style;
        if (feature is not PointFeature pointFeature) return false;

        var text = new TextBlock { MaxWidth = (float)callout.MaxWidth };
        text.AddText(feature[callout.TitleKey]?.ToString() ?? string.Empty,
            ToTextStyle(callout.TitleFont, callout.TitleFontColor ?? Color.Black, layer.Opacity));
        // The content is shown only when it is a string dictionary. Each pair goes on its own line
        // as "key: value", in enumeration order.
        if (feature[callout.ContentKey] is IDictionary<string, string> content)
        {
            foreach (var (key, value) in content)
                text.AddText($"\n{key}: {value}", ToTextStyle(callout.ContentFont, callout.ContentFontColor, layer.Opacity));
        }

        // The balloon's bottom centre sits Offset above the point (y grows downwards on screen).
        var (x, y) = viewport.WorldToScreenXY(pointFeature.Point.X, pointFeature.Point.Y);
        // The padding equals the corner radius, but is at least 4 so the text clears the corners.
        // For example, RectRadius 8 and text measuring 100 by 30 give a 116 by 46 balloon.
        var padding = (float)Math.Max(callout.RectRadius, 4);
        var width = text.MeasuredWidth + 2 * padding;
        var height = text.MeasuredHeight + 2 * padding;
        // The balloon is centred horizontally on x plus Offset.X. Its bottom edge sits at y minus
        // Offset.Y, and it extends upward by its full height.
        var rect = SKRect.Create((float)(x + callout.Offset.X) - width / 2,
            (float)(y - callout.Offset.Y) - height, width, height);
        var radius = (float)callout.RectRadius;

        if (callout.ShadowWidth > 0)
        {
            using var shadow = new SKPaint
            {
                Color = SKColors.Black.WithAlpha(80),
                IsAntialias = true,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, (float)callout.ShadowWidth)
            };
            // The shadow is drawn first, so the opaque background covers its centre and only the
            // blurred rim shows.
            canvas.DrawRoundRect(rect, radius, radius, shadow);
        }
        using var background = new SKPaint { Color = callout.BackgroundColor.ToSkia((float)layer.Opacity), IsAntialias = true };
        canvas.DrawRoundRect(rect, radius, radius, background);
        text.Paint(canvas, new SKPoint(rect.Left + padding, rect.Top + padding));

        // Clears the style's Invalidated flag once the callout has been drawn.
        callout.Invalidated = false;
        return true;
    }

    /// <summary>
    /// Maps the Mapsui font to a RichTextKit style. Bold becomes weight 700 and plain becomes 400.
    /// </summary>
    private static Topten.RichTextKit.Style ToTextStyle(Font font, Color color, double opacity) => new()
    {
        FontFamily = font.FontFamily,
        FontSize = (float)font.Size,
        FontWeight = font.Bold ? 700 : 400,
        FontItalic = font.Italic,
        TextColor = color.ToSkia((float)opacity)
    };
}
