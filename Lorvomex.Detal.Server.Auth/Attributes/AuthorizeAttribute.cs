/*
 * Two authorize attributes that turn a Permission enum value into a policy name through its
 * ToString. The cookie variant keeps the default authentication scheme, while the JWT variant pins
 * the bearer scheme in both constructors.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Auth.Attributes
{
    public class CookieAuthorizeAttribute : AuthorizeAttribute
    {
        public CookieAuthorizeAttribute()
            : base()
        {
            //nothing
        }

        public CookieAuthorizeAttribute(Permission permission)
            : base(permission.ToString())
        {
            //nothing
        }
    }

    public class JwtAuthorizeAttribute : AuthorizeAttribute
    {
        public JwtAuthorizeAttribute() : base()
        {
            // Limits authentication to the JWT bearer scheme, so the default scheme is not used
            // for this endpoint.
            AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme;
        }

        public JwtAuthorizeAttribute(Permission permission) : base(permission.ToString())
        {
            AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme;
        }
    }
}
