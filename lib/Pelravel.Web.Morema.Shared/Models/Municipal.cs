namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// A municipality, as listed in media/Municipals.json.
/// </summary>
public class Municipal
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}
