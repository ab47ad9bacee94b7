namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// A file held by the file service.
/// </summary>
public class FileResource
{
    public Guid FileResourceId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public long FileSize { get; set; }
}
