/*
 * Lists the permissions of the signed-in user. Handle reads the user from ICurrentAppUserService
 * and asks IAppUserPermissionManager for that user's permissions. Each one becomes an
 * AppUserPermission holding the permission and its HasAccess flag. It matches
 * RetrieveUserPermissionsQueryHandler except that the id comes from the principal, not the
 * request.
 */
using System.Net;
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class RetrieveCurrentUserPermissionsQueryHandler : IRequestHandler<RetrieveCurrentUserPermissionQuery,
    IResult<RetrieveUserPermissionQueryResponse>>
{
    private readonly IAppUserPermissionManager appUserPermissionManager;
    private readonly ICurrentAppUserService currentAppUserService;

    public RetrieveCurrentUserPermissionsQueryHandler(IAppUserPermissionManager appUserPermissionManager,
        ICurrentAppUserService currentAppUserService)
    {
        this.appUserPermissionManager = appUserPermissionManager;
        this.currentAppUserService = currentAppUserService;
    }

    public async Task<IResult<RetrieveUserPermissionQueryResponse>> Handle(RetrieveCurrentUserPermissionQuery request,
        CancellationToken cancellationToken)
    {
        var user = currentAppUserService.User();
        // With no principal, the handler answers 401 before the permission manager is called.
        if (user == null)
        {
            return Result<RetrieveUserPermissionQueryResponse>.Fail("Unable to authenticate user",
                (int)HttpStatusCode.Unauthorized);
        }
        
        var result = await appUserPermissionManager.RetrieveAsync(user.Id);
        // Entries with HasAccess false are kept, so the client sees each returned permission along
        // with its flag. A null result from the manager becomes a null list inside a success
        // result.
        return Result<RetrieveUserPermissionQueryResponse>.Success(
            new RetrieveUserPermissionQueryResponse(result
                ?.Select(x => new RetrieveUserPermissionQueryResponse.AppUserPermission(x.Permission)
                {
                    HasAccess = x.HasAccess
                })?.ToList()));
    }
}
