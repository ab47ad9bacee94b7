namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// A row of the resource table.
/// </summary>
public class ResourceTableResponse
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
}
