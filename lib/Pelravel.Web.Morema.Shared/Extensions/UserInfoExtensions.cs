using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Shared.Extensions;

public static class UserInfoExtensions
{
    /// <summary>
    /// Given and family name, else the display name.
    /// </summary>
    public static string GetFullname(this UserInfo? user)
    {
        if (user is null) return string.Empty;
        var fullname = $"{user.GivenName} {user.FamilyName}".Trim();
        return fullname.Length > 0 ? fullname : user.Name ?? string.Empty;
    }

    /// <summary>
    /// First letters of the first and last word of the full name, e.g. "Jane Q Doe" gives "JD".
    /// </summary>
    public static string GetInitials(this UserInfo? user)
    {
        var words = GetFullname(user).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return words.Length switch
        {
            0 => string.Empty,
            1 => words[0][..1].ToUpperInvariant(),
            _ => $"{words[0][0]}{words[^1][0]}".ToUpperInvariant()
        };
    }
}
