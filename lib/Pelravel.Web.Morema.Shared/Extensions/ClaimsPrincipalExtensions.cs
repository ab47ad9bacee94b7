using System.Security.Claims;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Shared.Extensions;

/// <summary>
/// Reads the user from the id token claims (oid, tid, name, given_name, family_name).
/// </summary>
public static class ClaimsPrincipalExtensions
{
    public static UserInfo ToUserInfo(this ClaimsPrincipal principal) => new()
    {
        Name = principal.FindFirst("name")?.Value,
        GivenName = principal.FindFirst("given_name")?.Value ?? principal.FindFirst(ClaimTypes.GivenName)?.Value,
        FamilyName = principal.FindFirst("family_name")?.Value ?? principal.FindFirst(ClaimTypes.Surname)?.Value
    };

    /// <summary>
    /// The user's object id ("oid"), else the subject ("sub").
    /// </summary>
    public static string GetUserId(this ClaimsPrincipal principal) =>
        principal.FindFirst("oid")?.Value ?? principal.FindFirst("sub")?.Value ?? string.Empty;

    /// <summary>
    /// The user's tenant ("tid").
    /// </summary>
    public static string? GetAccountId(this ClaimsPrincipal principal) => principal.FindFirst("tid")?.Value;
}
