namespace Pelravel.Web.Morema.Shared.Models;

/// <summary>
/// The signed-in user's names, read from the token claims.
/// </summary>
public class UserInfo
{
    public string? Name { get; set; }
    public string? GivenName { get; set; }
    public string? FamilyName { get; set; }
}
