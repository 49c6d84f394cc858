/*
 * Authenticates a user by name and password and issues an access token plus a stored refresh token
 * bound to a new session id. The handler runs a fixed chain of checks (API availability, client
 * version, licence, user, password, active flag, workstation, session limit), and each failure
 * returns early with its own error code. After the checks pass, it builds claims, generates the
 * tokens, persists the refresh token and session under the same sid, then queues a login record.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queues;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

/// <summary>
/// Every dependency is constructor-injected; the handler keeps no state of its own between
/// requests.
/// </summary>
public class IssueTokenByPasswordCommandHandler(
    UserManager<AppUserIdentity> userManager,
    IWorkstationStore workstationStore,
    LoggedInUserCommandQueue queueTask,
    IUserClaimsPrincipalFactory<AppUserIdentity> claimsFactory,
    IJwtTokenService jwtTokenService,
    IJwtTokenStore jwtTokenStore,
    IUserSessionStore sessionStore,
    ILicenceService licenceService,
    IDetalApiGuard detalApiGuard,
    ISessionLimitGuard sessionLimitGuard,
    IAppVersion appVersion)
    : IRequestHandler<IssueTokenByPasswordCommand, IResult<IssueTokenCommandResponse>>
{
    public async Task<IResult<IssueTokenCommandResponse>> Handle(IssueTokenByPasswordCommand request,
        CancellationToken cancellationToken)
    {
        // This runs before anything else and throws rather than returning a failed result, so the
        // caller sees an exception instead of an IResult.
        detalApiGuard.ThrowIfApiNotAvailable();

        // Version equality compares every component, so "1.2" does not match an expected 1.2.0:
        // its Build is -1, not 0. The expected version is also returned as a separate second
        // message so the client can read it directly.
        if (!Version.TryParse(request.Version, out var version) || appVersion.Version != version)
            return Result<IssueTokenCommandResponse>.Fail(
                new List<string> { $"Invalid client version. Excpected version is {appVersion.Version}", appVersion.Version.ToString() },
                412);

        if (!licenceService.IsValid())
            return Result<IssueTokenCommandResponse>.Fail("Invalid licence", ErrorCode.INVALID_LICENCE);


        var user = await userManager.FindByNameAsync(request.UserName);
        // An unknown user name and a wrong password return the same text and code, so the response
        // does not show which check failed.
        if (user is null)
            return Result<IssueTokenCommandResponse>.Fail($"Unable to authenticate user", ErrorCode.UNAUTHORIZED);

        if (!Lorvomex.Detal.Server.Auth.Utilty.HashPassword.Validate(request.Password, user.PasswordHash))
            return Result<IssueTokenCommandResponse>.Fail($"Unable to authenticate user", ErrorCode.UNAUTHORIZED);

        // This check runs only after a correct password, so the inactive message is never returned
        // for bad credentials.
        if (!user.IsAvailable || !user.IsActive)
            return Result<IssueTokenCommandResponse>.Fail(
                $"User is inactive. Please contact system administrator to activate user", ErrorCode.AUTH_USER_INACTIVE);

        var workstation = await workstationStore.FindById(request.WorkstationId);

        if (workstation is null)
            return Result<IssueTokenCommandResponse>.Fail("Workstation not found", ErrorCode.FORBIDDEN);

        if (await sessionLimitGuard.IsLimitExceededAsync())
            return Result<IssueTokenCommandResponse>.Fail("Concurrent logged in users limit exceeded", ErrorCode.AUTH_SESSION_LIMIT_EXCEEDED);

        var principal = await claimsFactory.CreateAsync(user);
        // The sid produced here keys both the refresh token and the session below, and
        // RefreshTokenCommandHandler later looks the refresh token up by this user id and sid.
        var token = jwtTokenService.GenerateToken(principal, workstation,out var sid);
        var refreshToken = jwtTokenService.GenerateRefreshToken();

        var saveSuccess = await jwtTokenStore.SaveRefreshTokenAsync(user.Id,refreshToken.Token, sid,
            refreshToken.ExpireDateUtc, refreshToken.GenerateDateUtc);

        if (!saveSuccess)
            return Result<IssueTokenCommandResponse>.Fail(
                $"An error has occurred during refresh token generation. Refresh token could not be stored", ErrorCode.AUTH_FAILED_REFRESH_TOKEN_GENERATION);

        var loginSuccess = await sessionStore.RefreshSessionAsync(user.Id, sid);

        if (!loginSuccess)
            return Result<IssueTokenCommandResponse>.Fail(
                $"An error has occurred during saving user session. User session could not be stored", ErrorCode.AUTH_FAILED_SESSION_SAVING);

        // The login history row is not written here; the command is handed to the queue with type
        // Login, and LoggedInUserCommandHandler inserts the record.
        await queueTask.EnqueueAsync(new LoggedInUserCommand(user.Id, AppEnums.LogInType.Login));
        
        // ExpireDateUtc in the response is the refresh token's expiry, not the access token's.
        return Result<IssueTokenCommandResponse>.Success(new IssueTokenCommandResponse
        {
            Token = token,
            RefreshToken = refreshToken.Token,
            ExpireDateUtc = refreshToken.ExpireDateUtc
        });
    }
}
