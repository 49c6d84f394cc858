using Microsoft.IdentityModel.Tokens;
using System.Text;

namespace Lorvomex.Detal.Server.Auth.Abstractions;

/// <summary>
/// Properties left unset keep their type defaults, so Key and the other strings are null and the
/// expiries are 0. Token expiry is in minutes, but refresh expiry is in hours.
/// </summary>
public class JwtOptions
{
    public const string Jwt = "Jwt";

    /// <summary>
    /// Applies only when configuration leaves SessionExpireInMinutes unset.
    /// </summary>
    private const int DEFAULT_SESSION_EXPIRE_IN_MINUTES = 5;

    /// <summary>
    /// Get or set the value for JWT key
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Get or set the JWT issuer
    /// </summary>
    public string Issuer { get; set; }

    /// <summary>
    /// Get or set the JWT audience
    /// </summary>
    public string Audience { get; set; }

    /// <summary>
    /// Get or set the JWT subject
    /// </summary>
    /// <remarks>
    /// is the unique identifier of the user for whom the JSON Web Token (JWT) is intended.
    /// The JWT (JSON Web Token) Standard specifies a set of claims and the "sub" (subject) claim is typically defined as a string or a URI.
    /// Here it is conventionally assumed "sub" to represents a unique identifier of the user.
    /// Allowing any string or URI lends flexibility. Some may use the user's name, others might use an email address, a Guid, or even a URI.
    /// tl:dr => typically the user id 
    /// </remarks>
    public string Subject { get; set; }

    /// <summary>
    /// Get or set the JWT token expiration in minutes
    /// </summary>
    public int TokenExpireInMinutes { get; set; }

    /// <summary>
    /// Generate a symmetric security key using the provided key
    /// </summary>
    public SymmetricSecurityKey SymmetricSecurityKey => new(Encoding.UTF8.GetBytes(Key));

    /// <summary>
    /// Get or set the JWT refresh token expiration in hours
    /// </summary>
    public int RefreshTokenExpireInHours { get; set; }

    /// <summary>
    /// Get or set the session expiration in minutes (to track active user sessions)
    /// </summary>
    public int SessionExpireInMinutes { get; set; } = DEFAULT_SESSION_EXPIRE_IN_MINUTES;

}
