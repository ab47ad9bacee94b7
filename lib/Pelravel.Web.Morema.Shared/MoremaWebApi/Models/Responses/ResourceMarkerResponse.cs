/*
 * Defines the marker answer with the same nine members, names and types as
 * ResourceMarkerInfoModel.
 */
namespace Pelravel.Services.MoremaWebApi.Models.Responses;

/// <summary>
/// Answer of POST api/resources/{id}/marker.
/// </summary>
public class ResourceMarkerResponse
{
    public string? Description { get; set; }
    public string? ResourceIdentifier { get; set; }
    public string? ResourceName { get; set; }
    public string? Address { get; set; }
    public string? Make { get; set; }
    public string? Model { get; set; }
    public double? AmountDrivenM { get; set; }
    public TimeSpan? TripDuration { get; set; }
    /// <summary>
    /// This is the one non-nullable member, so a missing value reads as false.
    /// </summary>
    public bool IsActive { get; set; }
}
