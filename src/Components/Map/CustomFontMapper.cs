/*
 * Resolves RichTextKit typefaces from the shared label cache by font family, using SkiaSharp's
 * default typeface when nothing suitable is cached.
 */
using SkiaSharp;

using Topten.RichTextKit;

namespace Pelravel.Web.Morema.Client.Components.Map
{
    public class CustomFontMapper : Topten.RichTextKit.FontMapper
    {
        private readonly CustomFontLabelCache _labelCache;

        public CustomFontMapper(CustomFontLabelCache labelCache)
        {
            _labelCache = labelCache;
        }

        /// <summary>
        /// Map this style to a typeface
        /// </summary>
        public override SKTypeface TypefaceFromStyle(IStyle style, bool ignoreFontVariants)
        {
            // GetTypeface returns null for an empty cache or a placeholder entry.
            return _labelCache.GetTypeface(style) ?? SKTypeface.Default;
        }
    }
}
