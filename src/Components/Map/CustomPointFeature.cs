/*
 * A map point feature that keeps the resource position response it was built from, so the pin
 * layer can find it by Id and refresh its fields and point.
 */
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Styles;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Components.Map
{
    public class CustomPointFeature : PointFeature
    {
        /// <summary>
        /// The position is lon/lat and is projected to spherical mercator.
        /// </summary>
        public CustomPointFeature(ResourcePositionResponse resourcePositionResponse)
            : base(SphericalMercator.FromLonLat(resourcePositionResponse.Position.X, resourcePositionResponse.Position.Y))
        {
            // Settable so a later update can swap in newer data.
            ResourcePositionResponse = resourcePositionResponse;
        }

        public ResourcePositionResponse ResourcePositionResponse { get; set; }
    }
}
