/*
 * Applies the permission flags in a request as a difference against the user's stored permissions.
 * Access that is missing is granted, stored access that is now false is revoked, and unchanged
 * entries cause no writes. When the loop ends, it publishes UpdateUserSecurityStampCommand, which
 * gives the user a fresh security stamp.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class UpdateUserPermissionsCommandHandler(IAppUserPermissionManager appUserPermissionManager, IMediator mediator) : IRequestHandler<UpdateUserPermissionsCommand, IResult>
{
    private readonly IAppUserPermissionManager appUserPermissionManager = appUserPermissionManager;
    private readonly IMediator mediator = mediator;

    public async Task<IResult> Handle(UpdateUserPermissionsCommand request, CancellationToken cancellationToken)
    {
        // Read once before the loop; later adds and removes are not reflected in this snapshot.
        var currentPermissions = await appUserPermissionManager.RetrieveAsync(request.UserId);

        foreach (var permission in request.AppUserPermissions)
        {
            var currentPermission = currentPermissions.FirstOrDefault(x => x.Permission == permission.Permission);

            if (permission.HasAccess)
            {
                // True when no stored entry exists or the stored entry denies access; in both
                // cases access is added.
                if (currentPermission?.HasAccess != true)
                {
                    await appUserPermissionManager.AddAsync(request.UserId, permission.Permission);
                }
            }

            // Revoking needs a stored entry that grants access, so permissions left out of the
            // request, or already denied, stay as they are.
            if (!permission.HasAccess && currentPermission != null && currentPermission.HasAccess)
            {
                await appUserPermissionManager.RemoveAsync(request.UserId, permission.Permission);
            }
        }

        // Runs after every change, even when nothing was added or removed.
        await mediator.Publish(new UpdateUserSecurityStampCommand(request.UserId), cancellationToken);

        return Result.Success();
    }
}
