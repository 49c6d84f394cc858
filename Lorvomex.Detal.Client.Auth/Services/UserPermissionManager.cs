/*
 * Tracks which permissions the current access token grants, and who the user is. The constructor
 * builds a map with every installed permission set to false. NotifyTokenChanged resets the map,
 * then sets true for each prm claim whose Guid matches an installed permission. HasAccess and
 * GetCurrentUser only read what the last NotifyTokenChanged left behind.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Lorvomex.Detal.Client.Auth.Providers;
using Lorvomex.Detal.Client.Auth.Utility;
using Lorvomex.Detal.Server.Shared.WellKnown;


namespace Lorvomex.Detal.Client.Auth.Services;

public class UserPermissionManager : IUserPermissionManager
{
    private readonly ITokenContainer tokenContainer;
    private readonly IPermissionUtils permissionUtils;
    private Dictionary<Permission, bool>? userPermissions;
    private CurrentUser? currentUser;

    public UserPermissionManager(
        ITokenContainer tokenContainer, IPermissionUtils permissionUtils)
    {
        this.tokenContainer = tokenContainer;
        this.permissionUtils = permissionUtils;
        // The map copies the permissions installed at construction time. If InstallPermissions has
        // not run yet, the map is empty and HasAccess returns false for everything.
        Initialize();
    }

    private void Initialize()
    {
        userPermissions = new Dictionary<Permission, bool>();
        var all = permissionUtils.AllPermissions();
        foreach (var permissionDenormalized in all)
        {
            userPermissions.Add(permissionDenormalized.Permission, false);
        }
    }

    public bool HasAccess(Permission permission)
    {
        // A permission that is not in the map yields the default pair, whose Value is false.
        return userPermissions!.FirstOrDefault(x => x.Key == permission).Value;
    }

    public void NotifyTokenChanged()
    {
        // Every entry is cleared first, so permissions from a previous token do not survive a
        // token change or a logout.
        var currPermissions = userPermissions!.Keys.ToArray();
        foreach (var p in currPermissions)
        {
            userPermissions![p] = false;
        }
        
        var jwt = tokenContainer.Get(WellKnown.AccessToken);
        if (!string.IsNullOrEmpty(jwt))
        {
            var reader = new JwtSecurityTokenHandler();
            var token = reader.ReadJwtToken(jwt);
            var prmClaims = token.Claims.Where(x => x.Type == "prm");
            foreach (var claim in prmClaims)
            {
                // Non-Guid prm values are skipped. Guid.TryParse accepts both the upper- and
                // lower-case forms that the policies compare against.
                var result = Guid.TryParse(claim.Value, out var toSet);
                if (result)
                {
                    // A Guid that matches no installed permission returns null and is ignored.
                    var perm = permissionUtils.GetPermission(toSet);
                    if (perm != null)
                        userPermissions![perm.Permission] = true;
                }
            }

            // token.Claims holds the claim types as they appear in the payload, so these lookups
            // match only if the token uses the ClaimTypes URI names. Otherwise the id and name
            // stay null.
            var name = token.Claims.FirstOrDefault(x => x.Type == ClaimTypes.Name)?.Value;
            var id = token.Claims.FirstOrDefault(x => x.Type == ClaimTypes.NameIdentifier)?.Value;
            currentUser = new CurrentUser(id!, name!);
        }
        else
        {
            // With no token, the current user is cleared.
            currentUser = null;
        }
    }
    
    public CurrentUser? GetCurrentUser()
    {
        return currentUser;
    }
}
