/*
 * Defines trip DTOs as the generated client sees them: every value is nullable, points are bare
 * X/Y pairs, and the trip kind is a two-member enum.
 */
namespace Pelravel.Services.MoremaWebApi.Client.Models;

// Models of the generated Morema Web API client: every member is nullable.

public class TripResponse
{
    public Guid? Id { get; set; }
    public Guid? ResourceId { get; set; }
    public Guid? TripId { get; set; }
    public DateTimeOffset? StartedAt { get; set; }
    public DateTimeOffset? EndedAt { get; set; }
    public Point? Origin { get; set; }
    public string? OriginAddress { get; set; }
    public Point? Destination { get; set; }
    public string? DestinationAddress { get; set; }
    public double? Length { get; set; }
    public double? EmissionCo2 { get; set; }
    public string? Comment { get; set; }
    public TripType? TripType { get; set; }
    public ICollection<TripExpenseResponse>? Expenses { get; set; }
    public ICollection<TripAttachmentResponse>? Attachments { get; set; }
}

/// <summary>
/// This Point is a separate type from NetTopologySuite's Point. Either coordinate may be null.
/// </summary>
public class Point
{
    public double? X { get; set; }
    public double? Y { get; set; }
}

/// <summary>
/// This enum is not the shared TripType. Commercial here takes implicit value 1, the same number as
/// Business and Commercial in the shared enum, and Private is 0 in both.
/// </summary>
public enum TripType
{
    Private,
    Commercial
}

public class TripExpenseResponse
{
    public Guid? ExpenseId { get; set; }
    public string? Title { get; set; }
    public double? Amount { get; set; }
    public ICollection<Guid?>? BlobIds { get; set; }
}

public class TripAttachmentResponse
{
    public Guid? AttachmentId { get; set; }
    public Guid? BlobId { get; set; }
}
