namespace Pelravel.Web.Morema.Shared.Options;

/// <summary>
/// Address of the file service and the scope of its access token.
/// </summary>
public class FileServiceOptions
{
    public string FileServiceURI { get; set; } = string.Empty;
    public string FileAccessScope { get; set; } = string.Empty;
}
