/*
 * Builds the claims identity ASP.NET Core Identity issues for a signed-in user. The base factory's
 * claims come first, and then the user's given name, surname, security stamp and upper-cased guid
 * are added. Last, the user's permissions are fetched by user id, and each granted one becomes a
 * "prm" claim.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Permissions;

namespace Lorvomex.Detal.Server.Auth.Services
{
    public class AppUserClaimsPrincipalFactory : UserClaimsPrincipalFactory<AppUserIdentity>
    {
        private readonly IAppUserPermissionManager userPermissionManager;

        public AppUserClaimsPrincipalFactory(
            UserManager<AppUserIdentity> userManager,
            IOptions<IdentityOptions> optionsAccessor, IAppUserPermissionManager userPermissionManager)
            : base(userManager, optionsAccessor)
        {
            this.userPermissionManager = userPermissionManager;
        }

        protected override async Task<ClaimsIdentity> GenerateClaimsAsync(AppUserIdentity user)
        {
            // The base call supplies the standard claims first; the custom claims below are
            // appended to the same identity.
            ClaimsIdentity identity = await base.GenerateClaimsAsync(user);

            identity.AddClaim(
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname", user.FirstName));
            identity.AddClaim(
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname", user.LastName));
            identity.AddClaim(
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid", user.SecurityStamp));
            // Guid.ToString() gives the lowercase hyphenated form, so upper-casing makes "uid"
            // come out in one fixed letter case, the same as the "prm" values.
            identity.AddClaim(new Claim("uid", user.Guid.ToString().ToUpper()));

            foreach (AppUserPermission permission in await userPermissionManager.RetrieveAsync(user.Id))
            {
                // Permissions with HasAccess false add nothing, so a user with no granted
                // permissions gets no "prm" claim at all.
                if (permission.HasAccess)
                {
                    identity.AddClaim(new Claim("prm", permission.Guid.ToString().ToUpper()));
                }
            }
            return identity;
        }
    }
}
