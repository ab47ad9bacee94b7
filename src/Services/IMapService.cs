/*
 * Mapsui styling contract that adds a font to a renderer, builds asset, callout and pin label
 * styles, and returns a default pin id.
 */
using Mapsui.Rendering;
using Mapsui.Styles;
using Pelravel.Web.Morema.Client.Components.Map;

namespace Pelravel.Web.Morema.Client.Services
{
    public interface IMapService
    {
        Task AddFont(IMapRenderer mapRenderer);
        Task<IStyle> CreateAssetStyle();
        Task<string> GetDefaultPinId();
        CustomCalloutStyle CreateCustomCalloutStyle(CustomPointFeature feature);
        LabelStyle CreatePinLabelStyle(CustomPointFeature feature);
    }
}
