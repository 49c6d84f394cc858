/*
 * MediatR request carrying one access flag per Permission for the user given by id, answered with
 * a plain IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class UpdateUserPermissionsCommand : IRequest<IResult>
    {
        public int UserId { get; }
        public IReadOnlyList<AppUserPermission> AppUserPermissions { get; }

        public UpdateUserPermissionsCommand(int userId, IReadOnlyList<AppUserPermission> appUserPermissions)
        {
            UserId = userId;
            // A null list becomes an empty one, so handlers can enumerate it without a null check;
            // any other list is kept by reference.
            AppUserPermissions = appUserPermissions ?? new List<AppUserPermission>();
        }

        /// <summary>
        /// Has the same shape as RetrieveUserPermissionQueryResponse.AppUserPermission but is a
        /// separate type, so values must be mapped between the two.
        /// </summary>
        public class AppUserPermission
        {
            public Permission Permission { get; }
            public bool HasAccess { get; init; }

            /// <summary>
            /// Permission is fixed at construction; HasAccess stays false unless an initializer
            /// sets it.
            /// </summary>
            public AppUserPermission(Permission permission)
            {
                Permission = permission;
            }
        }
    }
}
