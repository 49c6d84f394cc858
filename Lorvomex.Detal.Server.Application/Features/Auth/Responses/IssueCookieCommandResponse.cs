/*
 * Result of IssueCookieCommand, carrying a ClaimsPrincipal through a public setter, unlike the
 * init-only results.
 */
using System.Security.Claims;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Responses
{
    public class IssueCookieCommandResponse
    {
        public ClaimsPrincipal Principal { get; set; }
    }
}
