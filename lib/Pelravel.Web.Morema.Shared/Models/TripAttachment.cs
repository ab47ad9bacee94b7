namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// A file attached to a trip; BlobId is its id in the file service.
/// </summary>
public class TripAttachment
{
    public Guid AttachmentId { get; set; }
    public Guid BlobId { get; set; }
}
