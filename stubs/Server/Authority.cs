// Stand-in for the sign-in authority (Microsoft Entra ID as MSAL.js talks to it): instance
// discovery, OpenID metadata, authorize with PKCE, token and end session. It signs in the one
// test user of appsettings.json without a password and signs its tokens (HS256) with a key made
// at start, which the other stand-in APIs check.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Morema.Stubs.Server;

/// <summary>
/// Sign-in endpoints under <see cref="Path"/> and the bearer token check of the other APIs.
/// </summary>
public static class Authority
{
    public const string Path = "/authority";
    private static readonly byte[] Key = RandomNumberGenerator.GetBytes(32);
    private static readonly ConcurrentDictionary<string, Grant> Codes = new(), RefreshTokens = new();
    private static readonly string[] OidcScopes = ["openid", "profile", "offline_access", "email"];
    private const string SignedOut = "signed-out";

    private record Grant(string RedirectUri, string Challenge, string? Nonce, string Scope);

    public static void MapAuthority(this WebApplication app)
    {
        // The one client is the one the configuration API names.
        var clientId = Seed.Load("categories.json")["identification"]!["morema.web.default"]!["ClientId"]!.ToString();
        var user = app.Configuration.GetSection("Authority:User").GetChildren().ToDictionary(c => c.Key, c => (object?)c.Value);
        var clientInfo = Encode(JsonSerializer.SerializeToUtf8Bytes(new { uid = user["oid"], utid = user["tid"] }));
        var group = app.MapGroup(Path);
        string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}{Path}";

        // MSAL.js asks login.microsoftonline.com about an authority host it does not know; the
        // browser is pointed here for that host too.
        app.MapGet("/common/discovery/instance", (string authorization_endpoint) =>
        {
            var host = new Uri(authorization_endpoint).Authority;
            return Results.Json(new
            {
                tenant_discovery_endpoint = authorization_endpoint.Replace("oauth2/v2.0/authorize", "v2.0/.well-known/openid-configuration"),
                metadata = new[] { new { preferred_network = host, preferred_cache = host, aliases = new[] { host } } }
            });
        }).RequireCors("any");

        group.MapGet("v2.0/.well-known/openid-configuration", (HttpRequest r) => Results.Json(new
        {
            issuer = Base(r) + "/v2.0",
            authorization_endpoint = Base(r) + "/oauth2/v2.0/authorize",
            token_endpoint = Base(r) + "/oauth2/v2.0/token",
            end_session_endpoint = Base(r) + "/oauth2/v2.0/logout",
            jwks_uri = Base(r) + "/discovery/v2.0/keys",
            response_types_supported = new[] { "code" },
            response_modes_supported = new[] { "query", "fragment" },
            code_challenge_methods_supported = new[] { "S256" },
            grant_types_supported = new[] { "authorization_code", "refresh_token" },
            id_token_signing_alg_values_supported = new[] { "HS256" },
            scopes_supported = OidcScopes
        }));

        // The tokens are signed with a secret, so there is no public key to publish.
        group.MapGet("discovery/v2.0/keys", () => Results.Json(new { keys = Array.Empty<object>() }));

        // Signs the test user in at once, unless the user signed out in this browser: then a page
        // asks first, as a sign-in page would (and a silent request, prompt=none, is refused).
        group.MapGet("oauth2/v2.0/authorize", (HttpRequest r) =>
        {
            var q = r.Query;
            string redirect = q["redirect_uri"].ToString(), challenge = q["code_challenge"].ToString();
            if (q["client_id"] != clientId || !Uri.TryCreate(redirect, UriKind.Absolute, out _))
                return Results.BadRequest(new { error = "invalid_request", error_description = "Unknown client_id or no redirect_uri." });

            var signedOut = r.Cookies.ContainsKey(SignedOut) && q["confirm"] != "1";
            if (signedOut && q["prompt"] != "none")
                return Results.Content($"""<!DOCTYPE html><title>Sign in</title><link rel="icon" href="data:,"><p>You are signed out.</p><a id="sign-in" href="{WebUtility.HtmlEncode(r.Path + r.QueryString + "&confirm=1")}">Sign in as {WebUtility.HtmlEncode(user["name"]?.ToString())}</a>""", "text/html");
            if (q["confirm"] == "1")
                r.HttpContext.Response.Cookies.Delete(SignedOut, new CookieOptions { Path = Path });

            string answer;
            if (signedOut)
                answer = "error=login_required&error_description=" + Uri.EscapeDataString("The user is signed out.");
            else if (q["response_type"] != "code" || q["code_challenge_method"] != "S256" || challenge.Length == 0)
                answer = "error=invalid_request&error_description=" + Uri.EscapeDataString("response_type=code with an S256 code_challenge is required.");
            else
            {
                var code = Encode(RandomNumberGenerator.GetBytes(32));
                Codes[code] = new Grant(redirect, challenge, q["nonce"], q["scope"].ToString());
                answer = $"code={code}&client_info={clientInfo}";
            }

            var separator = q["response_mode"] == "query" ? (redirect.Contains('?') ? "&" : "?") : "#";
            return Results.Redirect($"{redirect}{separator}{answer}&state={Uri.EscapeDataString(q["state"].ToString())}");
        });

        group.MapPost("oauth2/v2.0/token", async (HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            Grant? grant = null;
            var valid = f["grant_type"].ToString() switch
            {
                "authorization_code" => Codes.TryRemove(f["code"].ToString(), out grant) && grant.RedirectUri == f["redirect_uri"]
                                        && grant.Challenge == Encode(SHA256.HashData(Encoding.ASCII.GetBytes(f["code_verifier"].ToString()))),
                "refresh_token" => RefreshTokens.TryGetValue(f["refresh_token"].ToString(), out grant),
                _ => false
            };
            if (!valid || f["client_id"] != clientId)
                return Results.BadRequest(new { error = "invalid_grant", error_description = "The code, code_verifier, refresh_token or client_id is not valid." });

            // Like Entra ID, the access token holds the resource scopes asked for, not the OpenID ones.
            var scope = f["scope"].ToString() is { Length: > 0 } asked ? asked : grant!.Scope;
            var granted = string.Join(' ', scope.Split(' ', StringSplitOptions.RemoveEmptyEntries).Except(OidcScopes)) is { Length: > 0 } resources ? resources : scope;
            var refreshToken = Encode(RandomNumberGenerator.GetBytes(32));
            RefreshTokens[refreshToken] = grant! with { Nonce = null };

            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new Dictionary<string, object?>(user) { ["iss"] = Base(r) + "/v2.0", ["sub"] = user["oid"], ["iat"] = now, ["nbf"] = now, ["exp"] = now + 3600, ["ver"] = "2.0" };
            var idToken = new Dictionary<string, object?>(claims) { ["aud"] = clientId };
            if (grant!.Nonce is not null)
                idToken["nonce"] = grant.Nonce;
            var accessToken = new Dictionary<string, object?>(claims) { ["azp"] = clientId, ["scp"] = granted };

            return Results.Json(new
            {
                token_type = "Bearer",
                scope = granted,
                expires_in = 3600,
                ext_expires_in = 3600,
                access_token = Sign(accessToken),
                id_token = Sign(idToken),
                refresh_token = refreshToken,
                client_info = clientInfo
            });
        });

        // Ends the browser's session and goes back to the address MSAL.js gives, with its state.
        group.MapGet("oauth2/v2.0/logout", (HttpResponse response, string? post_logout_redirect_uri, string? state) =>
        {
            response.Cookies.Append(SignedOut, "1", new CookieOptions { Path = Path, Secure = true, HttpOnly = true });
            return post_logout_redirect_uri is null
                ? Results.Text("Signed out.")
                : Results.Redirect(state is null ? post_logout_redirect_uri
                    : $"{post_logout_redirect_uri}{(post_logout_redirect_uri.Contains('?') ? '&' : '?')}state={Uri.EscapeDataString(state)}");
        });
    }

    /// <summary>
    /// The claims of an access token this authority issued, from the request's bearer header;
    /// null when it is missing, altered or expired.
    /// </summary>
    public static JsonObject? User(HttpRequest r)
    {
        var header = r.Headers.Authorization.ToString();
        var parts = header.StartsWith("Bearer ") ? header[7..].Split('.') : [];
        try
        {
            if (parts.Length != 3 || !CryptographicOperations.FixedTimeEquals(Base64Url.DecodeFromChars(parts[2]),
                    HMACSHA256.HashData(Key, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]))))
                return null;
            var claims = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1]))!.AsObject();
            return claims["scp"] is not null && (long)claims["exp"]! > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// The signed-in user's object id ("oid").
    /// </summary>
    public static string UserId(HttpRequest r) => User(r)?["oid"]?.ToString() ?? throw new UnauthorizedAccessException();

    /// <summary>
    /// Answers 401 unless the request carries a valid access token.
    /// </summary>
    public static TBuilder RequireUser<TBuilder>(this TBuilder builder) where TBuilder : IEndpointConventionBuilder =>
        builder.AddEndpointFilter(async (context, next) => User(context.HttpContext.Request) is null ? Results.Unauthorized() : await next(context));

    private static string Encode(byte[] bytes) => Base64Url.EncodeToString(bytes);

    private static string Sign(object payload)
    {
        var body = Encode("""{"alg":"HS256","typ":"JWT"}"""u8.ToArray()) + "." + Encode(JsonSerializer.SerializeToUtf8Bytes(payload));
        return body + "." + Encode(HMACSHA256.HashData(Key, Encoding.ASCII.GetBytes(body)));
    }
}
