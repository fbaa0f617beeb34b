// Stand-in for the product server's token service: signs short-lived access tokens (JWT, HMAC-SHA256,
// a key made at start) and hands out opaque refresh tokens. Tokens carry a "license" claim only for an
// account a test granted one.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace JalbeDex.ServerStandIn;

public sealed class TokenIssuer
{
    private const string Issuer = "JalbeDex.ServerStandIn";
    private readonly SymmetricSecurityKey _key = new(RandomNumberGenerator.GetBytes(32));
    private readonly JwtSecurityTokenHandler _handler = new();

    public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromMinutes(15);

    public string CreateAccessToken(Account account)
    {
        var claims = new List<Claim>
        {
            new(JwtRegisteredClaimNames.Sub, account.Id),
            new(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N")),
            new(JwtRegisteredClaimNames.Email, account.Email),
            new("username", account.Username)
        };
        if (account.Licence is not null)
            claims.Add(new Claim("license", account.Licence));

        var now = DateTime.UtcNow;
        var token = new JwtSecurityToken(Issuer, Issuer, claims, now, now + AccessTokenLifetime,
                                         new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));
        return _handler.WriteToken(token);
    }

    public static string CreateRefreshToken() =>
        Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// The account id of a valid, unexpired token signed here; null otherwise.
    /// </summary>
    public string? Validate(string? token)
    {
        if (string.IsNullOrWhiteSpace(token))
            return null;
        try
        {
            var principal = _handler.ValidateToken(token, new TokenValidationParameters
            {
                ValidIssuer = Issuer,
                ValidAudience = Issuer,
                IssuerSigningKey = _key,
                ClockSkew = TimeSpan.Zero
            }, out _);
            return principal.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? principal.FindFirst(JwtRegisteredClaimNames.Sub)?.Value;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The token of an Authorization header, with or without the "Bearer " scheme.
    /// </summary>
    public static string? FromHeader(HttpRequest request)
    {
        string? value = request.Headers.Authorization;
        if (string.IsNullOrWhiteSpace(value))
            return null;
        return value.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? value[7..].Trim() : value.Trim();
    }
}
