/*
 * Exposes the installed permission list and lookup by Guid.
 */
using System;
using System.Collections.Generic;
using Lorvomex.Detal.Client.Auth.Abstractions;

namespace Lorvomex.Detal.Client.Auth.Utility;

public interface IPermissionUtils
{
    IReadOnlyList<PermissionDenormalized> AllPermissions();
    PermissionDenormalized? GetPermission(Guid guid);
    
    /// <summary>
    /// Internal, so code outside this assembly reaches it only through the InstallPermissions
    /// extension.
    /// </summary>
    internal void Install<TPerm>() where TPerm : struct, System.Enum;
}
