using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Shared.Options;

/// <summary>
/// The cultures the user can pick, bound from the "Cultures" section of appsettings.json.
/// </summary>
public class Cultures
{
    public List<Culture> Supported { get; set; } = [];
}
