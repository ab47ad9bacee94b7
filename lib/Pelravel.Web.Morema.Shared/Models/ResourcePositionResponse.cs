using NetTopologySuite.Geometries;

namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// A resource's last position (lon/lat) with the fields its map callout shows.
/// </summary>
public class ResourcePositionResponse
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public Point Position { get; set; } = Point.Empty;
    public Dictionary<string, string>? Fields { get; set; }
}
