/*
 * Checks each cookie-authenticated request against the user's current security stamp. When the
 * stamp in the cookie's claims no longer matches, the principal is rejected and the cookie signed
 * out.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;

namespace Lorvomex.Detal.Server.Auth.SecurityStamp
{
    public class ValidatePrincipalCookieAuthenticationEvent : CookieAuthenticationEvents
    {
        private readonly IAppUserSecurityStampManager appUserSecurityStampManager;

        public ValidatePrincipalCookieAuthenticationEvent(IAppUserSecurityStampManager appUserSecurityStampManager)
        {
            this.appUserSecurityStampManager = appUserSecurityStampManager;
        }

        public override async Task ValidatePrincipal(CookieValidatePrincipalContext context)
        {
            try
            {
                var id = context.Principal?.FindFirstValue(ClaimTypes.NameIdentifier);
                // A missing or non-numeric name identifier skips the check and falls through to
                // rejection.
                if (int.TryParse(id, out var userId))
                {
                    var principalSecurityStamp = context.Principal.FindFirstValue(ClaimTypes.PrimarySid);
                    var securityStamp = await appUserSecurityStampManager.Get(userId);
                    // The comparison ignores case, so a claim of "ab-cd" matches a stored "AB-CD".
                    // A blank stored stamp never passes.
                    if (!string.IsNullOrWhiteSpace(securityStamp) &&
                        string.Equals(principalSecurityStamp, securityStamp, StringComparison.InvariantCultureIgnoreCase))
                        return;
                }
            }
            catch { }
            // Any exception, such as a database failure while loading the stamp, also ends here in
            // rejection.
            context.RejectPrincipal();
            await context.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
        }
    }
}
