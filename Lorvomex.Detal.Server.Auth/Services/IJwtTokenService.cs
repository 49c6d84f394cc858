using System.Security.Claims;
using Lorvomex.Detal.Server.Auth.Abstractions;

namespace Lorvomex.Detal.Server.Auth.Services;

public interface IJwtTokenService
{
    /// <summary>
    /// Generates a JWT token
    /// </summary>
    /// <param name="claimsPrincipal"></param>
    /// <returns></returns>
    string GenerateToken(ClaimsPrincipal claimsPrincipal, Workstation workstation, out Guid sid);

    /// <summary>
    /// Uses the caller's session id, while the out overload hands its sid back to the caller.
    /// </summary>
    string GenerateToken(ClaimsPrincipal claimsPrincipal, Workstation workstation, Guid sid);

    /// <summary>
    /// Generate a refresh token
    /// </summary>
    /// <returns></returns>
    JwtRefreshToken GenerateRefreshToken();

    /// <summary>
    /// Gets the claims principal from an expired token
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    ClaimsPrincipal? GetPrincipalFromExpiredToken(string token);
}
