/*
 * Result of both permission queries, holding one access flag per Permission.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Responses
{
    public class RetrieveUserPermissionQueryResponse
    {
        public IReadOnlyList<AppUserPermission> Permissions { get; }

        public RetrieveUserPermissionQueryResponse(IReadOnlyList<AppUserPermission> permissions)
        {
            // A null list becomes an empty one, so callers can enumerate it without a null check.
            Permissions = permissions ?? new List<AppUserPermission>();
        }

        /// <summary>
        /// Has the same shape as UpdateUserPermissionsCommand.AppUserPermission but is a separate
        /// type, so a response must be mapped before it can be sent back as a command.
        /// </summary>
        public class AppUserPermission
        {
            public Permission Permission { get; }
            public bool HasAccess { get; init; }

            public AppUserPermission(Permission permission)
            {
                Permission = permission;
            }
        }
    }
}
