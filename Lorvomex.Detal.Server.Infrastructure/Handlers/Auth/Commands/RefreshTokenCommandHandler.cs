/*
 * Exchanges an expired access token plus its refresh token for a new pair while keeping the same
 * session id. The expired token supplies the user name, the sid and the "wri" workstation id.
 * VerifyRefreshToken checks the refresh token against the row that a stored procedure returns for
 * that user and sid. A new refresh token is then stored under the same sid; unlike the login
 * handler, this one neither refreshes the session nor queues a login record.
 */
using System.Data;
using Microsoft.AspNetCore.Identity;
using System.Data.SqlClient;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Entities;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Security.Claims;
using MediatR;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class RefreshTokenCommandHandler(
    DapperRepository dapperRepository,
    UserManager<AppUserIdentity> userManager,
    IUserClaimsPrincipalFactory<AppUserIdentity> claimsFactory,
    IWorkstationStore workstationStore,
    IJwtTokenService jwtTokenService,
    IJwtTokenStore jwtTokenStore,
    ILicenceService licenceService,
    IDetalApiGuard detalApiGuard)
    : IRequestHandler<RefreshTokenCommand, IResult<RefreshTokenCommandResponse>>
{
    public async Task<IResult<RefreshTokenCommandResponse>> Handle(RefreshTokenCommand request,
        CancellationToken cancellationToken)
    {
        detalApiGuard.ThrowIfApiNotAvailable();

        if (!licenceService.IsValid())
            return Result<RefreshTokenCommandResponse>.Fail("Invalid licence", ErrorCode.INVALID_LICENCE);

        // A null principal means the token could not be read, and the handler treats that as an
        // authentication failure.
        var expired = jwtTokenService.GetPrincipalFromExpiredToken(request.Token);

        if (expired is null)
            return Result<RefreshTokenCommandResponse>.Fail($"Unable to authenticate user", ErrorCode.UNAUTHORIZED);

        var user = await userManager.FindByNameAsync(expired.Identity.Name);

        if (user is null)
            return Result<RefreshTokenCommandResponse>.Fail($"Unable to authenticate user", ErrorCode.UNAUTHORIZED);

        // A missing or malformed sid claim makes validSid false and fails the request before the
        // database is queried.
        var validSid =  Guid.TryParse(expired.FindFirstValue(ClaimTypes.Sid),out var expiredSid);

        if (!validSid || !await VerifyRefreshToken(user.Id, request.RefreshToken, expiredSid))
            return Result<RefreshTokenCommandResponse>.Fail("Refresh token is expired or invalid", ErrorCode.AUTH_INVALID_TOKEN);

        // A missing or non-numeric "wri" claim becomes 0, and the store is then asked for
        // workstation 0; a null result fails with FORBIDDEN.
        var workstationId = int.TryParse(expired.FindFirstValue("wri"), out var wid) ? wid : 0;
        var workstation = await workstationStore.FindById(workstationId);

        if (workstation is null)
            return Result<RefreshTokenCommandResponse>.Fail("Workstation not found", ErrorCode.FORBIDDEN);

        // The active check comes after token verification, so a deactivated user with a valid
        // refresh token gets AUTH_USER_INACTIVE, not AUTH_INVALID_TOKEN.
        if (!user.IsAvailable || !user.IsActive)
            return Result<RefreshTokenCommandResponse>.Fail(
                $"User is inactive. Please contact system administrator to activate user", ErrorCode.AUTH_USER_INACTIVE);

        var principal = await claimsFactory.CreateAsync(user);
        // Reusing expiredSid keeps the new tokens tied to the existing session, so revoking by
        // this sid still covers them.
        var token = jwtTokenService.GenerateToken(principal, workstation, expiredSid);
        var refreshToken = jwtTokenService.GenerateRefreshToken();

        var saveSuccess = await jwtTokenStore.SaveRefreshTokenAsync(user.Id, refreshToken.Token, expiredSid,
            refreshToken.ExpireDateUtc, refreshToken.GenerateDateUtc);

        if (!saveSuccess)
            return Result<RefreshTokenCommandResponse>.Fail(
                $"An error has occurred during refresh token generation. Refresh token could not be stored", ErrorCode.AUTH_FAILED_REFRESH_TOKEN_GENERATION);

        return Result<RefreshTokenCommandResponse>.Success(new RefreshTokenCommandResponse
        {
            Token = token,
            RefreshToken = refreshToken.Token,
            ExpireDateUtc = refreshToken.ExpireDateUtc
        });
    }

    /// <summary>
    /// The refresh token is accepted only if the sid is non-empty, a stored row exists with a
    /// non-empty token, the token matches exactly (ordinal, case-sensitive), and it has not
    /// expired. For example, a stored expiry of 10:00 UTC checked at 10:01 UTC returns false.
    /// </summary>
    private async Task<bool> VerifyRefreshToken(int userId, string refreshToken, Guid sid)
    {
        if (Guid.Empty == sid)
            return false;
        
        var stored = await GetRefreshTokenByUserId(userId, sid);

        if (string.IsNullOrEmpty(stored?.Token) || !string.Equals(stored.Token, refreshToken) || stored.ExpireDateUtc.AsUniversalTime() < DateTime.UtcNow)
            return false;

        return true;
    }

    /// <summary>
    /// The stored procedure receives typed Int and UniqueIdentifier parameters; a null result is
    /// allowed and handled by the null-conditional check in VerifyRefreshToken.
    /// </summary>
    private async Task<RefreshToken?> GetRefreshTokenByUserId(int userId, Guid sid)
    {
        var paramUserId = new SqlParameter("@UserId", SqlDbType.Int) { Value = userId };
        var paramSid = new SqlParameter("@Sid", SqlDbType.UniqueIdentifier) { Value = sid };

        return await dapperRepository.RetrieveAsync<RefreshToken>("pos.RefreshTokens_RetrieveByUserIdAndSid",
            new List<SqlParameter> { paramUserId, paramSid });
    }
}
