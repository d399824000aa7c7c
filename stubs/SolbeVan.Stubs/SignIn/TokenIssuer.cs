// Stands in for the sign-in service's token signing (Azure AD B2C): makes an RSA key at start, issues the id and
// access tokens with the claims the client reads (DataBaseHandler.FromClaims), and gives the stand-in API the
// parameters that check them. Tests call it directly for a bearer token.
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace SolbeVan.Stubs;

/// <summary>
/// What the sign-in form asks for. Role is "", "Admin" or "SuperUser"; Team is the id of the user's team.
/// </summary>
public record SignInUser(string DisplayName, string Email, string Role = "", string Team = "")
{
    /// <summary>
    /// The same email always gets the same object id, so a user signing in again finds their stored record.
    /// </summary>
    public string Oid => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Email.Trim().ToLowerInvariant()))).ToString();
}

public class TokenIssuer
{
    public const string ClientId = "solbevan-dashboard";

    public const string ApiScope = "api://solbevan/access";

    public const string TenantId = "5e1be7a0-0000-4000-8000-000000000001";

    public static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

    public TokenIssuer(string issuer)
    {
        Issuer = issuer;
        Key = new RsaSecurityKey(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
    }

    public string Issuer { get; }

    public RsaSecurityKey Key { get; }

    public TokenValidationParameters ValidationParameters => new()
    {
        ValidIssuer = Issuer,
        ValidAudience = ClientId,
        IssuerSigningKey = Key,
        NameClaimType = "name",
        RoleClaimType = "role"
    };

    /// <summary>
    /// The id token: the user's claims plus the nonce of the sign-in request (msal.js checks it).
    /// </summary>
    public string IdToken(SignInUser user, string? nonce)
    {
        var claims = UserClaims(user);
        if (!string.IsNullOrEmpty(nonce))
        {
            claims["nonce"] = nonce;
        }

        return Sign(claims);
    }

    /// <summary>
    /// The bearer token the client sends to the API (and tests send through HttpClient).
    /// </summary>
    public string AccessToken(SignInUser user, string scope = ApiScope)
    {
        var claims = UserClaims(user);
        claims["scp"] = scope;

        return Sign(claims);
    }

    private static Dictionary<string, object> UserClaims(SignInUser user)
    {
        var claims = new Dictionary<string, object>
        {
            ["ver"] = "2.0",
            ["tid"] = TenantId,
            ["sub"] = user.Oid,
            ["oid"] = user.Oid,
            ["name"] = user.DisplayName,
            ["emails"] = new List<string> { user.Email },
            ["extension_AuthorizationCode"] = user.Role,
            ["extension_Team"] = user.Team,
            ["extension_TeamId"] = "0",
            ["extension_Company"] = "",
            ["extension_StripeId"] = "",
            // Paid access is never granted here (billing is a stand-in that answers unpaid).
            ["extension_SoundAccess"] = "False",
            ["extension_ExperienceAccess"] = "False",
            ["extension_OutingAccess"] = "False"
        };
        if (!string.IsNullOrEmpty(user.Role))
        {
            claims["role"] = user.Role;
        }

        return claims;
    }

    private string Sign(Dictionary<string, object> claims)
    {
        var now = DateTime.UtcNow;

        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = Issuer,
            Audience = ClientId,
            IssuedAt = now,
            NotBefore = now,
            Expires = now + Lifetime,
            Claims = claims,
            SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.RsaSha256)
        });
    }
}
