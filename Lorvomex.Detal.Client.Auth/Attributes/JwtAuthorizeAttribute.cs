/*
 * Lets an action or component require a Permission by using the enum member's name as its
 * authorization policy name.
 */
using Microsoft.AspNetCore.Authorization;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Client.Auth.Attributes;

public class JwtAuthorizeAttribute : AuthorizeAttribute
{
    public JwtAuthorizeAttribute(Permission permission) : base(permission.ToString())
    {
    }
}
