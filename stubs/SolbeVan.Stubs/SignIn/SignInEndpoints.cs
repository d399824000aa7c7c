// Stands in for the sign-in service (Azure AD B2C) that the client reaches through MSAL
// (Microsoft.Authentication.WebAssembly.Msal, which runs msal-browser 2.x in the page).
//
// What msal.js needs from an authority, and where this file answers it (authority = {origin}/signin):
// - HTTPS: msal refuses an http authority (Program serves https://localhost:5001 with a certificate made at start).
// - Trust without Microsoft's instance discovery: the client lists the authority's host with its port in
//   KnownAuthorities ("localhost:5001"); otherwise msal asks a Microsoft host, which can't be reached.
// - OpenID discovery at {authority}/v2.0/.well-known/openid-configuration (msal's default protocol mode adds
//   "v2.0/"; the plain OIDC path answers too) with issuer, authorization_endpoint, token_endpoint, jwks_uri and
//   end_session_endpoint (msal refuses to log out without it).
// - Authorize: auth-code flow with PKCE (S256). msal sends client_id, redirect_uri, scope, state, nonce,
//   code_challenge and response_mode=fragment; the answer goes back to redirect_uri with code and state in the
//   fragment (or the query). prompt=none (msal's hidden-iframe renewal) answers login_required, so the client
//   signs in again through the form.
// - Token: form POST from the page (cross-origin capable: CORS open, custom x-client-* headers allowed) for
//   grant_type=authorization_code (code + code_verifier) and grant_type=refresh_token. The answer carries
//   token_type, scope (msal caches the access token under these scopes, so the requested ones are echoed),
//   expires_in, access_token, id_token (with the request's nonce) and refresh_token.
// - Logout: redirects to post_logout_redirect_uri with the request's state.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace SolbeVan.Stubs;

public static class SignInEndpoints
{
    public const string CorsPolicy = "signin";

    private record PendingCode(SignInUser User, string? Nonce, string? CodeChallenge, string? Scope);

    private const string Form = """
        <!DOCTYPE html>
        <html lang="en">
        <head><meta charset="utf-8"><title>Sign in (stand-in)</title></head>
        <body>
        <h1>Sign in</h1>
        <p>Stand-in for the sign-in service: no password; what you enter here goes into your tokens.</p>
        <form method="post">
            <p><label>Display name <input name="display_name" required></label></p>
            <p><label>Email <input name="email" type="email" required></label></p>
            <p><label>Role <select name="role"><option value="">User</option><option>Admin</option><option>SuperUser</option></select></label></p>
            <p><label>Team id <input name="team"></label></p>
            <p><button type="submit">Sign in</button></p>
        </form>
        </body>
        </html>
        """;

    public static void MapSignIn(this IEndpointRouteBuilder app, TokenIssuer tokens)
    {
        var signIn = app.MapGroup("signin").RequireCors(CorsPolicy);
        var codes = new ConcurrentDictionary<string, PendingCode>();
        var refreshTokens = new ConcurrentDictionary<string, SignInUser>();

        IResult Discovery(HttpRequest request)
        {
            var authority = $"{request.Scheme}://{request.Host}{request.PathBase}/signin";

            return Results.Json(new
            {
                issuer = tokens.Issuer,
                authorization_endpoint = authority + "/oauth2/authorize",
                token_endpoint = authority + "/oauth2/token",
                end_session_endpoint = authority + "/oauth2/logout",
                jwks_uri = authority + "/discovery/keys",
                response_types_supported = new[] { "code" },
                response_modes_supported = new[] { "query", "fragment" },
                subject_types_supported = new[] { "pairwise" },
                id_token_signing_alg_values_supported = new[] { "RS256" },
                code_challenge_methods_supported = new[] { "S256" },
                scopes_supported = new[] { "openid", "profile", "offline_access", TokenIssuer.ApiScope }
            });
        }

        signIn.MapGet("v2.0/.well-known/openid-configuration", Discovery);
        signIn.MapGet(".well-known/openid-configuration", Discovery);

        signIn.MapGet("discovery/keys", () =>
        {
            var key = tokens.Key.Rsa.ExportParameters(false);

            return Results.Json(new
            {
                keys = new[]
                {
                    new
                    {
                        kty = "RSA",
                        use = "sig",
                        alg = "RS256",
                        kid = tokens.Key.KeyId,
                        n = Base64UrlEncoder.Encode(key.Modulus),
                        e = Base64UrlEncoder.Encode(key.Exponent)
                    }
                }
            });
        });

        signIn.MapGet("oauth2/authorize", (HttpRequest request) =>
            request.Query["prompt"] == "none"
                ? Back(request, new() { ["error"] = "login_required", ["state"] = request.Query["state"] })
                : Results.Content(Form, "text/html"));

        // The form has no action, so it posts to the authorize URL with msal's query string still on it.
        signIn.MapPost("oauth2/authorize", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var user = new SignInUser(form["display_name"].ToString(),
                form["email"].ToString(),
                form["role"].ToString(),
                form["team"].ToString());
            var code = RandomHandle();
            codes[code] = new PendingCode(user,
                request.Query["nonce"],
                request.Query["code_challenge"],
                request.Query["scope"]);

            return Back(request, new() { ["code"] = code, ["state"] = request.Query["state"] });
        });

        signIn.MapPost("oauth2/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string? scope = form["scope"];

            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    if (!codes.TryRemove(form["code"].ToString(), out var pending))
                    {
                        return TokenError("invalid_grant", "Unknown or used code.");
                    }

                    if (!string.IsNullOrEmpty(pending.CodeChallenge)
                        && pending.CodeChallenge != Base64UrlEncoder.Encode(
                            SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))))
                    {
                        return TokenError("invalid_grant", "The code_verifier does not match the code_challenge.");
                    }

                    return TokenAnswer(pending.User, pending.Nonce, scope ?? pending.Scope);

                case "refresh_token":
                    return refreshTokens.TryGetValue(form["refresh_token"].ToString(), out var user)
                        ? TokenAnswer(user, null, scope)
                        : TokenError("invalid_grant", "Unknown refresh token.");

                default:
                    return TokenError("unsupported_grant_type", "Only authorization_code and refresh_token.");
            }
        });

        signIn.MapGet("oauth2/logout", (HttpRequest request) =>
        {
            var target = request.Query["post_logout_redirect_uri"].ToString();
            if (string.IsNullOrEmpty(target))
            {
                target = "/";
            }

            string? state = request.Query["state"];

            return Results.Redirect(string.IsNullOrEmpty(state)
                ? target
                : target + (target.Contains('?') ? "&" : "?") + "state=" + Uri.EscapeDataString(state));
        });

        IResult TokenAnswer(SignInUser user, string? nonce, string? scope)
        {
            var refreshToken = RandomHandle();
            refreshTokens[refreshToken] = user;
            scope = string.IsNullOrEmpty(scope) ? TokenIssuer.ApiScope : scope;

            return Results.Json(new
            {
                token_type = "Bearer",
                scope,
                expires_in = (int)TokenIssuer.Lifetime.TotalSeconds,
                ext_expires_in = (int)TokenIssuer.Lifetime.TotalSeconds,
                access_token = tokens.AccessToken(user, scope),
                id_token = tokens.IdToken(user, nonce),
                refresh_token = refreshToken
            });
        }
    }

    /// <summary>
    /// Redirects to the request's redirect_uri with the values in the fragment (response_mode=fragment, msal's
    /// default) or the query.
    /// </summary>
    private static IResult Back(HttpRequest request, Dictionary<string, string?> values)
    {
        var redirectUri = request.Query["redirect_uri"].ToString();
        var separator = request.Query["response_mode"] == "fragment" ? "#" : redirectUri.Contains('?') ? "&" : "?";
        var parameters = string.Join("&", values
            .Where(v => !string.IsNullOrEmpty(v.Value))
            .Select(v => v.Key + "=" + Uri.EscapeDataString(v.Value!)));

        return Results.Redirect(redirectUri + separator + parameters);
    }

    private static IResult TokenError(string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: StatusCodes.Status400BadRequest);

    private static string RandomHandle() => Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
}
