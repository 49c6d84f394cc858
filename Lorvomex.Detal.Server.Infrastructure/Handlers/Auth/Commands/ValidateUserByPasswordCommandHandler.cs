/*
 * Checks a user name and password without issuing anything. The API guard runs first. Then the
 * user is found by name, the password is verified against the stored hash, and the account must be
 * available and active. An unknown user and a wrong password both return UNAUTHORIZED, with
 * different messages. The inactive-account code is returned only after the password has been
 * verified. Success returns a Result of IssueTokenCommandResponse with no data.
 */
using MediatR;
using Microsoft.AspNetCore.Identity;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class ValidateUserByPasswordCommandHandler(UserManager<AppUserIdentity> userManager, IDetalApiGuard detalApiGuard) : IRequestHandler<ValidateUserByPasswordCommand, IResult>
{
    private readonly UserManager<AppUserIdentity> userManager = userManager;
    private readonly IDetalApiGuard detalApiGuard = detalApiGuard;

    public async Task<IResult> Handle(ValidateUserByPasswordCommand request, CancellationToken cancellationToken)
    {
        // Throws before any lookup when the API is unavailable, so no Result is returned in that
        // case.
        detalApiGuard.ThrowIfApiNotAvailable();

        var user = await userManager.FindByNameAsync(request.UserName);

        if (user is null)
        {
            return Result<IssueTokenCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        // The null-forgiving operator assumes every user found here has a stored password hash.
        if (!HashPassword.Validate(request.Password, user.PasswordHash!))
        {
            return Result<IssueTokenCommandResponse>.Fail("Unable to authenticate user password", ErrorCode.UNAUTHORIZED);
        }

        if (!user.IsAvailable || !user.IsActive)
        {
            return Result<IssueTokenCommandResponse>.Fail("User is inactive. Please contact system administrator to activate user", ErrorCode.AUTH_USER_INACTIVE);
        }

        return Result<IssueTokenCommandResponse>.Success();
    }
}
