/*
 * Holds the list of described permissions that is filled by Install and read by
 * UserPermissionManager. Lookups by Guid search that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvomex.Detal.Client.Auth.Abstractions;
using Lorvomex.Detal.Client.Auth.Utility;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Client.Auth.Utility;

public class PermissionUtils : IPermissionUtils
{
    private List<PermissionDenormalized>? denormalized;

    public PermissionUtils()
    {
        denormalized = new List<PermissionDenormalized>();
    }

    public void Install<TPerm>()
        where TPerm : struct, Enum
    {
        // Each distinct TPerm value is converted by its numeric value. For example, a TPerm member
        // equal to 3 becomes the Permission whose value is 3, and its attributes are then read
        // from Permission.
        var perms = Enum.GetValues<TPerm>().Distinct().ToList().ConvertAll(x => (Permission) Enum.ToObject(typeof(Permission), x));
        foreach (var perm in perms)
        {
            denormalized!.Add(new PermissionDenormalized(perm));
        }
    }

    public IReadOnlyList<PermissionDenormalized> AllPermissions()
    {
        return denormalized!;
    }

    public PermissionDenormalized? GetPermission(Guid guid)
    {
        // Linear search. It returns the first entry with that Guid, or null when none matches.
        return denormalized?.FirstOrDefault(x => x.PermissionGuid == guid);
    }
}
