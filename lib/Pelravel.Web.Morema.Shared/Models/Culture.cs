using System.Globalization;

namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// A culture the user can pick, with its flag icon class and display name. Binds from
/// configuration as { "CultureInfo": "en-GB", "CultureIcon": "...", "CultureDisplayName": "..." }.
/// </summary>
public record Culture(CultureInfo CultureInfo, string CultureIcon, string CultureDisplayName);
