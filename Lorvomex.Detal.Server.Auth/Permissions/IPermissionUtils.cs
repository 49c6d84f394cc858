using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Auth.Abstractions;

namespace Lorvomex.Detal.Server.Auth.Permissions
{
    /// <summary>
    /// Lookups over the Permission enum return PermissionDenormalized views, which carry names,
    /// descriptions and group data read from attributes. Map is internal, so only code in this
    /// assembly can call it. CreateCode gives the policy string for one permission.
    /// </summary>
    public interface IPermissionUtils
    {
        /// <summary>
        /// List all permissions
        /// </summary>
        /// <returns></returns>
        IReadOnlyList<PermissionDenormalized> AllPermissions();

        /// <summary>
        /// List all the permission in a group
        /// </summary>
        /// <returns></returns>
        IReadOnlyList<PermissionDenormalized> AllPermissionsInGroup(PermissionGroup group);

        /// <summary>
        /// Get the permission by GUID
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        PermissionDenormalized Permission(Guid guid);

        /// <summary>
        /// Create the policy code for the given permission
        /// </summary>
        /// <param name="permission"></param>
        /// <returns></returns>
        string CreateCode(Permission permission);

        /// <summary>
        /// Adds the granted from one yto another permission
        /// </summary>
        /// <typeparam name="TGroup"></typeparam>
        /// <typeparam name="TPerm"></typeparam>
        internal void Map<TGroup, TPerm>() where TGroup : struct, Enum where TPerm : struct, Enum;
    }
}
