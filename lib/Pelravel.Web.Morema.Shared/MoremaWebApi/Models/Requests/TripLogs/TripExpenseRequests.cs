namespace Pelravel.Services.MoremaWebApi.Models.Requests.TripLogs;

/// <summary>
/// Body of POST api/triplog/{resourceId}/trip-entries/{tripId}/expenses.
/// </summary>
public class TripExpenseCreateRequest
{
    public string Title { get; set; } = string.Empty;
    public double Amount { get; set; }
    public Guid[] FileIds { get; set; } = [];
}

/// <summary>
/// Body of PATCH api/triplog/{resourceId}/trip-entries/{tripId}/expenses; FileIds replace the
/// expense's files.
/// </summary>
public class TripExpenseUpdateRequest : TripExpenseCreateRequest
{
    public Guid ExpenseId { get; set; }
}

/// <summary>
/// One item of the array body of POST api/triplog/{resourceId}/trip-entries/{tripId}/attachments.
/// </summary>
public class TripAttachmentUpdateRequest
{
    public Guid AttachmentId { get; set; }
    public Guid FileId { get; set; }
}
