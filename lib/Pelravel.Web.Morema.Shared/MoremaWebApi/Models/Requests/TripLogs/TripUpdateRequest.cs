/*
 * Defines the trip patch body. Text fields default to empty strings and points default to
 * Point.Empty, so none of them is null.
 */
using NetTopologySuite.Geometries;

namespace Pelravel.Services.MoremaWebApi.Models.Requests.TripLogs;

/// <summary>
/// Body of PATCH api/triplog/{resourceId}/trip-entries/{tripId}.
/// </summary>
public class TripUpdateRequest
{
    public DateTime StartedAt { get; set; }
    public DateTime EndedAt { get; set; }
    public Point Origin { get; set; } = Point.Empty;
    public string OriginAddress { get; set; } = string.Empty;
    public Point Destination { get; set; } = Point.Empty;
    public string DestinationAddress { get; set; } = string.Empty;
    public double Length { get; set; }
    public double EmissionsCo2 { get; set; }
    public string Comment { get; set; } = string.Empty;
    /// <summary>
    /// When unset, this defaults to Private, the enum's zero member.
    /// </summary>
    public TripTypeUpdateRequest TripType { get; set; }
}

/// <summary>
/// Business has value 1 here, matching Commercial in the generated client enum.
/// </summary>
public enum TripTypeUpdateRequest
{
    Private,
    Business
}
