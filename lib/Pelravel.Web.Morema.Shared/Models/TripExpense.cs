namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// An expense on a trip; BlobIds are the ids of its files in the file service.
/// </summary>
public class TripExpense
{
    public Guid ExpenseId { get; set; }
    public string Title { get; set; } = string.Empty;
    public double Amount { get; set; }
    public Guid[] BlobIds { get; set; } = [];
}
