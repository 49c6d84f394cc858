/*
 * Signs a user in by card number and issues a JWT access token together with a refresh token. The
 * request passes a fixed series of gates in order: API availability, an exact client version
 * match, the licence, the card lookup, the user's state, the workstation's existence and the
 * concurrent session limit. The first gate that fails ends the request with its own error code.
 * After the gates, the claims principal feeds the token service, whose token id links the access
 * token to the stored refresh token and to the user's session. The login event is queued only when
 * both stores have accepted their writes.
 */
using Microsoft.AspNetCore.Identity;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queues;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands
{
    public class IssueTokenByCardNumberCommandHandler : IRequestHandler<IssueTokenByCardNumberCommand, IResult<IssueTokenCommandResponse>>
    {
        private readonly UserManager<AppUserIdentity> userManager;
        private readonly IWorkstationStore workstationStore;
        private readonly DapperRepository dapperRepository;
        private readonly LoggedInUserCommandQueue queueTask;
        private readonly IUserClaimsPrincipalFactory<AppUserIdentity> claimsFactory;
        private readonly IJwtTokenService jwtTokenService;
        private readonly IJwtTokenStore jwtTokenStore;
        private readonly ILicenceService licenceService;
        private readonly IUserSessionStore sessionStore;
        private readonly IDetalApiGuard detalApiGuard;
        private readonly ISessionLimitGuard sessionLimitGuard;
        private readonly IAppVersion appVersion;

        public IssueTokenByCardNumberCommandHandler(UserManager<AppUserIdentity> userManager,
           IWorkstationStore workstationStore,
           DapperRepository dapperRepository,
           LoggedInUserCommandQueue queueTask,
           IUserClaimsPrincipalFactory<AppUserIdentity> claimsFactory,
           IJwtTokenService jwtTokenService,
           IJwtTokenStore jwtTokenStore,
           ILicenceService licenceService,
           IUserSessionStore sessionStore,
           IDetalApiGuard detalApiGuard,
           ISessionLimitGuard sessionLimitGuard,
           IAppVersion appVersion)
        {
            this.userManager = userManager;
            this.workstationStore = workstationStore;
            this.dapperRepository = dapperRepository;
            this.queueTask = queueTask;
            this.claimsFactory = claimsFactory;
            this.jwtTokenService = jwtTokenService;
            this.jwtTokenStore = jwtTokenStore;
            this.licenceService = licenceService;
            this.sessionStore = sessionStore;
            this.detalApiGuard = detalApiGuard;
            this.sessionLimitGuard = sessionLimitGuard;
            this.appVersion = appVersion;
        }

        public async Task<IResult<IssueTokenCommandResponse>> Handle(IssueTokenByCardNumberCommand request,
            CancellationToken cancellationToken)
        {
            // This guard returns nothing, so it can stop the request only by throwing, and it runs
            // before every other check.
            detalApiGuard.ThrowIfApiNotAvailable();

            // The version must parse and equal the server's version exactly. For example, a client
            // sending 1.2 to a server on 1.2.0 fails, because Version treats a missing build
            // component as -1 rather than 0.
            if (!Version.TryParse(request.Version, out var version) || appVersion.Version != version)
            {
                // The list carries the message and, as a second entry, the bare expected version
                // string.
                return Result<IssueTokenCommandResponse>
                    .Fail(new List<string> { $"Invalid client version. Excpected version is {appVersion.Version}", appVersion.Version.ToString() }, ErrorCode.INVALID_VERSION);
            }

            if (!licenceService.IsValid())
            {
                return Result<IssueTokenCommandResponse>.Fail("Invalid licence", ErrorCode.INVALID_LICENCE);
            }

            // A null or blank name means that no user's card hash matched the given card number.
            var userName = await GetUserNameByCardNumber(request.CardNumber);
            if (string.IsNullOrWhiteSpace(userName))
            {
                return Result<IssueTokenCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
            }

            // The name comes from a separate user list, so the Identity store can still return
            // null for it, and that case is treated like an unknown card.
            var user = await userManager.FindByNameAsync(userName);

            if (user is null)
            {
                return Result<IssueTokenCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
            }
            else if (!user.IsAvailable || !user.IsActive)
            {
                return Result<IssueTokenCommandResponse>
                    .Fail("User is inactive. Please contact system administrator to activate user", ErrorCode.AUTH_USER_INACTIVE);
            }

            var workstation = await workstationStore.FindById(request.WorkstationId);
            if (workstation is null)
            {
                return Result<IssueTokenCommandResponse>.Fail("Workstation not found", ErrorCode.FORBIDDEN);
            }

            // The limit is checked after the user and workstation are known but before any token
            // or session is created, so a refused login writes nothing in this handler.
            if (await sessionLimitGuard.IsLimitExceededAsync())
            {
                return Result<IssueTokenCommandResponse>.Fail("Concurrent logged in users limit exceeded", ErrorCode.AUTH_SESSION_LIMIT_EXCEEDED);
            }

            var claimsPrincipal = await claimsFactory.CreateAsync(user);

            Guid tokenId;
            // The token id produced here is the key that ties this access token to the refresh
            // token and session saved next.
            var accessToken = jwtTokenService.GenerateToken(claimsPrincipal, workstation, out tokenId);
            var refreshToken = jwtTokenService.GenerateRefreshToken();

            // Each store reports success as a bool, and a false result becomes its own error code
            // instead of an exception.
            if (!await jwtTokenStore.SaveRefreshTokenAsync(user.Id, refreshToken.Token, tokenId, refreshToken.ExpireDateUtc, refreshToken.GenerateDateUtc))
            {
                return Result<IssueTokenCommandResponse>.Fail("An error has occurred during refresh token generation. Refresh token could not be stored", ErrorCode.AUTH_FAILED_REFRESH_TOKEN_GENERATION);
            }

            if (!await sessionStore.RefreshSessionAsync(user.Id, tokenId))
            {
                return Result<IssueTokenCommandResponse>.Fail("An error has occurred during saving user session. User session could not be stored", ErrorCode.AUTH_FAILED_SESSION_SAVING);
            }

            // Bearer marks this as a token login, unlike the cookie flow, and it is queued only
            // after both writes succeeded.
            await queueTask.EnqueueAsync(new LoggedInUserCommand(user.Id, AppEnums.LogInType.Bearer));

            // The expiry returned to the client is the refresh token's, not the access token's.
            return Result<IssueTokenCommandResponse>.Success(new IssueTokenCommandResponse()
            {
                Token = accessToken,
                RefreshToken = refreshToken.Token,
                ExpireDateUtc = refreshToken.ExpireDateUtc,
            });
        }

        /// <summary>
        /// Loads every row from the stored procedure, drops rows with no card hash, and validates
        /// each remaining hash against the card number in turn. It returns the user name of the
        /// first row that validates, or null when none does. If two rows validate, list order
        /// decides which name is returned.
        /// </summary>
        private async Task<string?> GetUserNameByCardNumber(string cardNumber)
        {
            var userDto = (await dapperRepository.RetrieveListAsync<UserDto>("pos.ErpUsers_RetrieveAll", null))
                .Where(user => !string.IsNullOrEmpty(user.CardNumberHash))
                .FirstOrDefault(user => HashPassword.Validate(cardNumber, user.CardNumberHash));

            return userDto?.UserName;
        }
    }
}
