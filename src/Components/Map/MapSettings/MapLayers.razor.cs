/*
 * Shows two clickable buttons, each an image with a localized caption, that switch the map between
 * OpenStreetMap tiles and Bing aerial tiles. A click calls ChangeMapStyle with that button's fixed
 * KnownTileSource, which only hands it to the parent's OnLayerChanged callback. The component
 * holds no state, so which style is active is up to the parent. Captions and alt texts are looked
 * up in ILocalizationService on each render.
 */
using BruTile.Predefined;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelravel.Web.Morema.Client.Services;

namespace Pelravel.Web.Morema.Client.Components.Map.MapSettings
{
    public class MapLayers:ComponentBase
    {
        /// <summary>
        /// OnLayerChanged Callback for filter selected
        /// </summary>
        [Parameter] public EventCallback<KnownTileSource> OnLayerChanged { get; set; }

        /// <summary>
        /// Localization service
        /// </summary>
        [Inject] private ILocalizationService locale { get; set; }

        /// <summary>
        /// Changes the map style
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public async Task ChangeMapStyle(KnownTileSource layer)
        {
            // If the parent bound no handler, invoking the default callback does nothing and
            // completes at once.
            await OnLayerChanged.InvokeAsync(layer);
        }

        /// <summary>
        /// Renders the buttons for the default and the satellite map.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "map-layers-default-button");
            builder.AddAttribute(2, "class", " d-inline-flex flex-column p-2 text-center filter-hover");
            // The lambda ignores the mouse event and always passes OpenStreetMap; creating the
            // callback with this as receiver re-renders this component after the click.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeMapStyle(KnownTileSource.OpenStreetMap)));
            builder.OpenElement(4, "img");
            builder.AddAttribute(5, "id", "map-layers-default-image");
            builder.AddAttribute(6, "class", "filter-image-resize filter-image-style");
            builder.AddAttribute(7, "src", "media/default_map.png");
            builder.AddAttribute(8, "alt", (string)locale["map.filter.defaultmap.icon.alttext"]);
            builder.CloseElement();
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "id", "map-layers-default-text");
            builder.AddAttribute(11, "class", "filter-image-text");
            builder.AddContent(12, (string)locale["map.filter.defaultmap.icon.text"]);
            builder.CloseElement();
            builder.CloseElement();

            // Mirrors the first button with its own ids; sequence numbers continue from 13 so each
            // stays unique within this method and diffing matches the two buttons correctly.
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "id", "map-layers-satellite-button");
            builder.AddAttribute(15, "class", " d-inline-flex flex-column p-2 text-center filter-hover");
            // Same as the first button's handler, but with BingAerial, the satellite style.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeMapStyle(KnownTileSource.BingAerial)));
            builder.OpenElement(17, "img");
            builder.AddAttribute(18, "id", "map-layers-satellite-image");
            builder.AddAttribute(19, "class", "filter-image-resize filter-image-style");
            builder.AddAttribute(20, "src", "media/satelite_map.png");
            builder.AddAttribute(21, "alt", (string)locale["map.filter.satellitemap.icon.alttext"]);
            builder.CloseElement();
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "id", "map-layers-satellite-text");
            builder.AddAttribute(24, "class", "filter-image-text");
            builder.AddContent(25, (string)locale["map.filter.satellitemap.icon.text"]);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
