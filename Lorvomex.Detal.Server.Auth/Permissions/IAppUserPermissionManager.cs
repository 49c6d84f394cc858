using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Auth.Abstractions;

namespace Lorvomex.Detal.Server.Auth.Permissions
{
    /// <summary>
    /// Grants and revocations are keyed by numeric user id and a single Permission value.
    /// </summary>
    public interface IAppUserPermissionManager
    {
        /// <summary>
        /// Grants the permission to the selected user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        Task AddAsync(int userId, Permission permission);

        /// <summary>
        /// Revokes the permission to the selected user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        Task RemoveAsync(int userId, Permission permission);

        /// <summary>
        /// Returns the user's grants as AppUserPermission entries, keyed by the same user id.
        /// </summary>
        Task<IReadOnlyList<AppUserPermission>> RetrieveAsync(int userId);
    }
}
