/*
 * Defines trip DTOs as deserialized from api/triplog. The ids and StartedAt are required, and the
 * remaining trip fields are optional. Expenses and attachments start as empty lists, so a body
 * that omits them still yields lists.
 */
using NetTopologySuite.Geometries;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Services.MoremaWebApi.Models.Responses;

/// <summary>
/// A trip as api/triplog returns it (camelCase, points as GeoJSON, TripType as its name).
/// </summary>
public class TripResponse
{
    public Guid Id { get; set; }
    public Guid ResourceId { get; set; }
    public Guid TripId { get; set; }
    public DateTime StartedAt { get; set; }
    /// <summary>
    /// EndedAt may be null; carried into TripViewModel, a null EndedAt makes Duration null.
    /// </summary>
    public DateTime? EndedAt { get; set; }
    public Point? Origin { get; set; }
    public string? OriginAddress { get; set; }
    public Point? Destination { get; set; }
    public string? DestinationAddress { get; set; }
    public double? Length { get; set; }
    public double? EmissionsCo2 { get; set; }
    /// <summary>
    /// This uses the shared TripType, where Business and Commercial both have value 1.
    /// </summary>
    public TripType? TripType { get; set; }
    public string? Comment { get; set; }
    /// <summary>
    /// The empty default holds only when the field is absent. An explicit null in the JSON still
    /// replaces it.
    /// </summary>
    public List<TripExpenseResponse> Expenses { get; set; } = [];
    public List<TripAttachmentResponse> Attachments { get; set; } = [];
}

public class TripExpenseResponse
{
    public Guid ExpenseId { get; set; }
    public string Title { get; set; } = string.Empty;
    public double Amount { get; set; }
    public Guid[] BlobIds { get; set; } = [];
}

public class TripAttachmentResponse
{
    public Guid AttachmentId { get; set; }
    public Guid BlobId { get; set; }
}
