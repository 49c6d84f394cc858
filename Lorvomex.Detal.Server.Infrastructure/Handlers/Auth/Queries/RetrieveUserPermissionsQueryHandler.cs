/*
 * Lists the permissions of the user named in request.UserId, whoever is asking. Each entry from
 * IAppUserPermissionManager is projected into an AppUserPermission with its HasAccess flag, the
 * same way as for the current user.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class RetrieveUserPermissionsQueryHandler : IRequestHandler<RetrieveUserPermissionQuery,
    IResult<RetrieveUserPermissionQueryResponse>>
{
    private readonly IAppUserPermissionManager appUserPermissionManager;

    public RetrieveUserPermissionsQueryHandler(IAppUserPermissionManager appUserPermissionManager)
    {
        this.appUserPermissionManager = appUserPermissionManager;
    }

    public async Task<IResult<RetrieveUserPermissionQueryResponse>> Handle(RetrieveUserPermissionQuery request,
        CancellationToken cancellationToken)
    {
        // The user's existence is not checked. Whatever the manager returns is projected,
        // including entries with HasAccess false, and a null result becomes a null list inside a
        // success result.
        var result = await appUserPermissionManager.RetrieveAsync(request.UserId);
        return Result<RetrieveUserPermissionQueryResponse>.Success(
            new RetrieveUserPermissionQueryResponse(result
                ?.Select(x => new RetrieveUserPermissionQueryResponse.AppUserPermission(x.Permission)
                {
                    HasAccess = x.HasAccess
                })?.ToList()));
    }
}
