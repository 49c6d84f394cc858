/*
 * AddAuth reads these settings once: the JWT validation values, the cookie lifetime in hours (zero
 * means the default) and the section bound to JwtOptions.
 */
using Microsoft.Extensions.Configuration;

namespace Lorvomex.Detal.Server.Auth;

public class AuthOptions
{
    public string JwtIssuer { get; set; }
    public string JwtAudience { get; set; }
    public string JwtKey { get; set; }
    public int CookieExpireInHours { get; set; }
    public IConfigurationSection JwtSection { get; set; }
}
