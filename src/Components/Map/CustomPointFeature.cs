using Mapsui.Layers;
using Mapsui.Styles;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Components.Map
{
    /// <summary>
    /// A point feature that keeps the server response it was built from, so an update can refresh
    /// its fields.
    /// </summary>
    public class CustomPointFeature : PointFeature
    {
        public ResourcePositionResponse ResourcePositionResponse { get; set; }
    }
}
