using NetTopologySuite.Geometries;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Shared.ViewModels;

/// <summary>
/// A trip of a resource. Its public properties are the trip grid's columns; Length is in metres.
/// </summary>
public class TripViewModel
{
    public Guid Id { get; set; }
    public Guid ResourceId { get; set; }
    public Guid TripId { get; set; }
    public DateTime StartedAt { get; set; }
    public DateTime? EndedAt { get; set; }
    public TimeSpan? Duration => EndedAt - StartedAt;
    public Point? Origin { get; set; }
    public string? OriginAddress { get; set; }
    public Point? Destination { get; set; }
    public string? DestinationAddress { get; set; }
    public double? Length { get; set; }
    public double? EmissionsCo2 { get; set; }
    public TripType? TripType { get; set; }
    public string? Comment { get; set; }
    public List<TripExpense> Expenses { get; set; } = [];
    public List<TripAttachment> Attachments { get; set; } = [];
}
