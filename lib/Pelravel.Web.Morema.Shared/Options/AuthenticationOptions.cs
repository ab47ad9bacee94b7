namespace Pelravel.Web.Morema.Shared.Options;

/// <summary>
/// Sign-in settings for MSAL; DefaultAccessScopes is the one scope the API token is asked for.
/// </summary>
public class AuthenticationOptions
{
    public string? Authority { get; set; }
    public string? ClientId { get; set; }
    public bool ValidateAuthority { get; set; } = true;
    public string DefaultAccessScopes { get; set; } = string.Empty;
}
