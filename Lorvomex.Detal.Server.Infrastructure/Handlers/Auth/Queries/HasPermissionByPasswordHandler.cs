/*
 * Checks whether a user, named and authenticated by the request itself, holds a given permission;
 * the signed-in principal is not used. The user comes from ASP.NET Core Identity's UserManager,
 * and the password is checked with HashPassword.Validate against that identity's PasswordHash.
 * Permissions come from IAppUserPermissionManager. The checks run in order (unknown user, wrong
 * password, inactive or unavailable, permission), and the first failure is returned.
 */
using System.Net;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class HasPermissionByPasswordHandler : IRequestHandler<HasPermissionByPasswordQuery, IResult>
{
    private readonly UserManager<AppUserIdentity> userManager;
    private readonly IAppUserPermissionManager appUserPermissionManager;

    public HasPermissionByPasswordHandler(UserManager<AppUserIdentity> userManager,
        IAppUserPermissionManager appUserPermissionManager)
    {
        this.userManager = userManager;
        this.appUserPermissionManager = appUserPermissionManager;
    }

    public async Task<IResult> Handle(HasPermissionByPasswordQuery request, CancellationToken cancellationToken)
    {
        var user = await userManager.FindByNameAsync(request.UserName);
        if (user == null)
        {
            return Result<HasPermissionByPasswordQuery>.Fail("Unable to authenticate user",
                (int)HttpStatusCode.Unauthorized);
        }

        // An unknown user and a wrong password both return 401, but with different messages.
        if (!HashPassword.Validate(request.Password, user.PasswordHash))
        {
            return Result<HasPermissionByPasswordQuery>.Fail("Unable to authenticate user password",
                (int)HttpStatusCode.Unauthorized);
        }

        // Activity is checked only after the password, so an inactive user who gives a wrong
        // password gets the password error.
        if (!user.IsAvailable || !user.IsActive)
        {
            return Result<HasPermissionByPasswordQuery>.Fail(
                "User is inactive. Please contact system administrator to activate user",
                ErrorCode.AUTH_USER_INACTIVE);
        }

        var permissions = await appUserPermissionManager.RetrieveAsync(user.Id);
        // Access needs an entry whose Permission equals the requested one and whose HasAccess is
        // true. A missing entry and an entry with HasAccess false are both reported as
        // AUTH_INSUFFICIENT_PERMISSION.
        if (permissions.Any(x => x.Permission == request.Permission && x.HasAccess))
        {
            return Result<HasPermissionByPasswordQuery>.Success();
        }

        return Result<HasPermissionByPasswordQuery>.Fail("User does not have access to selected permission",
            ErrorCode.AUTH_INSUFFICIENT_PERMISSION);
    }
}
