namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// What the map's resource panel shows for one resource.
/// </summary>
public class ResourceMarkerInfoModel
{
    public string? Description { get; set; }
    public string? ResourceIdentifier { get; set; }
    public string? ResourceName { get; set; }
    public string? Address { get; set; }
    public string? Make { get; set; }
    public string? Model { get; set; }
    public double? AmountDrivenM { get; set; }
    public TimeSpan? TripDuration { get; set; }
    public bool IsActive { get; set; }
}
