using Mapsui.Rendering;
using Mapsui.Styles;
using SkiaSharp;

namespace Pelravel.Web.Morema.Client.Components.Map;

/// <summary>
/// Label cache that also caches typefaces, so the two bundled web fonts are fetched once and then
/// reused by label rendering and by the rich text font mapper.
/// </summary>
public class CustomFontLabelCache(HttpClient? httpClient = null)
{
    private readonly Dictionary<Font, object> _cacheTypeface = new Dictionary<Font, object>();
    private readonly Dictionary<(string Text, Font Font, Brush BackColor, Color ForeColor, float Opacity), IDrawableImage> _labelCache = new Dictionary<(string Text, Font Font, Brush BackColor, Color ForeColor, float Opacity), IDrawableImage>();

    public T GetOrCreateLabel<T>(string text, LabelStyle style, float layerOpacity, Func<LabelStyle, string, float, CustomFontLabelCache, T> createLabelAsBitmap) where T : IDrawableImage
    {
        // Every field in the key changes the rendered bitmap, so a change to any one of them gives
        // a new cache entry rather than a stale label.
        var key = (text, style.Font, style.BackColor, style.ForeColor, layerOpacity);
        if (!_labelCache.TryGetValue(key, out var labelInfo))
        {
            labelInfo = createLabelAsBitmap(style, text, layerOpacity, this);
            _labelCache[key] = labelInfo;
        }

        // The cached value is stored as IDrawableImage, so the cast assumes callers always ask with
        // the same T that created it.
        return (T)labelInfo;
    }

    public T GetOrCreateTypeface<T>(Font font, Func<Font, T> createTypeFace) where T : class
    {
        // Fonts are keyed by the Font instance itself, so equal fonts share one typeface only if
        // Font compares by value.
        if (!_cacheTypeface.TryGetValue(font, out object? typeFace))
        {
            // The fonts come from the host of the client that MapService hands in. The download
            // blocks on an async call because this interface method is synchronous; the browser
            // cannot block, so there the caller's factory is used.
            var client = OperatingSystem.IsBrowser() ? null : httpClient;
            if (client != null && font.FontFamily == "BebasNeue")
            {
                using var stream =
                    client.GetStreamAsync(
                            $"{client.BaseAddress}fonts/BebasNeue/BebasNeue-Regular.ttf")
                        .ConfigureAwait(false).GetAwaiter().GetResult();
                typeFace = SKTypeface.FromStream(stream);
            }
            else if (client != null && font.FontFamily == "SourceSans")
            {
                using var s = client
                    .GetStreamAsync(
                        $"{client.BaseAddress}fonts/SourceSans/SourceSans3-VariableFont_wght.ttf")
                    .ConfigureAwait(false).GetAwaiter().GetResult();
                typeFace = SKTypeface.FromStream(s);
            }
            else
            {
                // Any other family falls back to the caller's factory, and that result is cached
                // as well.
                typeFace = createTypeFace(font);
            }

            _cacheTypeface[font] = typeFace;
        }

        // A font the stream overload could not read is cached as a Font placeholder, which is no
        // T: the caller's factory gives the typeface then.
        return typeFace as T ?? createTypeFace(font);
    }

    public object GetOrCreateTypeface(Font font,
        Stream fontStream)
    {
        if (!_cacheTypeface.TryGetValue(font, out object? typeFace))
        {
            // SkiaSharp has no native library in the browser here, so there the font stays unread.
            if (!OperatingSystem.IsBrowser() && (font.FontFamily == "BebasNeue" || font.FontFamily == "SourceSans"))
            {
                typeFace = SKTypeface.FromStream(fontStream);
            }

            // A null typeface is cached as a Font placeholder so the font is never loaded a second
            // time.
            _cacheTypeface[font] = typeFace ?? new Font();
        }

        return typeFace;
    }

    public SKTypeface? GetTypeface(Topten.RichTextKit.IStyle style)
    {
        // Matching ignores case, so a style family "bebasneue" still finds the "BebasNeue" entry.
        var source = _cacheTypeface.Keys.FirstOrDefault(s => string.Compare(s.FontFamily, style.FontFamily, StringComparison.CurrentCultureIgnoreCase) == 0);
        // When no family matches, the first cached font is used, so any loaded custom font beats
        // the platform default.
        source??=_cacheTypeface.Keys.FirstOrDefault();

        if (source != null)
            return _cacheTypeface[source] as SKTypeface;
        return null;
    }
}
