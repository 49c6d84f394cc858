/*
 * Builds signed JWT access tokens and random refresh tokens, and reads claims back from access
 * tokens whose lifetime has passed. Access tokens carry the caller's claims plus a session id and
 * workstation claims. They are signed with the configured symmetric key using HMAC-SHA256.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Lorvomex.Detal.Server.Auth.Abstractions;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;

namespace Lorvomex.Detal.Server.Auth.Services;

public class JwtTokenService : IJwtTokenService
{
    private readonly JwtOptions options;
    private readonly TokenValidationParameters expiredTokenValidationParameters;
    private readonly ILogger<JwtTokenService> logger;

    public JwtTokenService(IOptions<JwtOptions> options, ILogger<JwtTokenService> logger)
    {
        this.options = options.Value;
        this.logger = logger;
        // Only the signature is checked here. Lifetime, issuer and audience are skipped so that an
        // expired access token still yields its principal.
        expiredTokenValidationParameters = new TokenValidationParameters()
        {
            ValidateAudience = false,
            ValidateIssuer = false,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = this.options.SymmetricSecurityKey,
            ValidateLifetime = false,
        };
    }

    public JwtRefreshToken GenerateRefreshToken()
    {
        // 64 random bytes encode to an 88-character Base64 string; expiry is now plus
        // RefreshTokenExpireInHours.
        var randomBytes= new byte[64];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(randomBytes);
            var token= Convert.ToBase64String(randomBytes);
            var expireDate= DateTime.UtcNow.AddHours(options.RefreshTokenExpireInHours);
            return new JwtRefreshToken(token,expireDate);
        }
    }
    /// <summary>
    /// Starts a new session id and hands it back to the caller; the overload below reuses an
    /// existing one instead.
    /// </summary>
    public string GenerateToken(ClaimsPrincipal claimsPrincipal, Workstation workstation, out Guid sid)
    {
        sid = Guid.NewGuid();
        return GenerateTokenWithSid(claimsPrincipal, workstation, sid);
    }

    public string GenerateToken(ClaimsPrincipal claimsPrincipal, Workstation workstation, Guid sid)
        => GenerateTokenWithSid(claimsPrincipal, workstation, sid);

    private string GenerateTokenWithSid(ClaimsPrincipal claimsPrincipal, Workstation workstation, Guid sid)
    {
        var issuer = options.Issuer;
        var audience = options.Audience;
        JwtSecurityToken token;

        // Not-before is passed as null, so the token is valid from issue until now plus
        // TokenExpireInMinutes; with 15 the token lasts a quarter of an hour.
        var expires = new DateTime?(DateTime.UtcNow.AddMinutes(options.TokenExpireInMinutes));
        var claims = claimsPrincipal.Claims
            .Append(new Claim(ClaimTypes.Sid, sid.ToString().ToUpper()))
            .Append(new Claim("wri", workstation.Id.ToString()))
            .Append(new Claim("wrn", workstation.MachineName));
            

        var credentials = new SigningCredentials(options.SymmetricSecurityKey, SecurityAlgorithms.HmacSha256);

        token = new JwtSecurityToken(issuer, audience, claims, null, expires, credentials);

        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    public ClaimsPrincipal GetPrincipalFromExpiredToken(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }
        try
        {
            var claimsPrincipal = new JwtSecurityTokenHandler()
            .ValidateToken(token, expiredTokenValidationParameters, out var securityToken);
            // A token whose header names any algorithm other than HS256 is refused, even though
            // its signature validated.
            if (securityToken is not JwtSecurityToken jwtSecurityToken
            || !jwtSecurityToken.Header.Alg.Equals(SecurityAlgorithms.HmacSha256, StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            return claimsPrincipal;
        }
        catch (Exception ex)
        {
            // A bad signature or a malformed token throws inside ValidateToken; it is logged and
            // turned into null like the other failures.
            logger.LogError(ex, string.Empty);
            return null;
        }
    }
}
