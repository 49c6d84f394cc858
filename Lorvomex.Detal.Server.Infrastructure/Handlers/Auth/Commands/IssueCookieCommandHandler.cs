/*
 * Checks a user name and password and, on success, builds the claims principal used for cookie
 * sign-in. The handler finds the user through the Identity user manager and verifies the password
 * against the stored hash. It then rejects unavailable or inactive users and queues a logged-in
 * event tagged as a cookie login. Finally it returns the principal from the claims factory inside
 * a success result. Each rejection comes back as a failed result with an error code, not as an
 * exception.
 */
using Microsoft.AspNetCore.Identity;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queues;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands
{
    public class IssueCookieCommandHandler : IRequestHandler<IssueCookieCommand, IResult<IssueCookieCommandResponse>>
    {
        private readonly UserManager<AppUserIdentity> userManager;
        private readonly IUserClaimsPrincipalFactory<AppUserIdentity> claimsFactory;
        private readonly LoggedInUserCommandQueue queueTask;

        public IssueCookieCommandHandler(UserManager<AppUserIdentity> userManager,
            IUserClaimsPrincipalFactory<AppUserIdentity> claimsFactory,
            LoggedInUserCommandQueue queueTask)
        {
            this.userManager = userManager;
            this.claimsFactory = claimsFactory;
            this.queueTask = queueTask;
        }

        public async Task<IResult<IssueCookieCommandResponse>> Handle(IssueCookieCommand request, CancellationToken cancellationToken)
        {
            var user = await userManager.FindByNameAsync(request.UserName);
            if (user is null)
            {
                // An unknown user and a wrong password give the same message and code, so the
                // response does not show which of the two checks failed.
                return Result<IssueCookieCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
            }
            else if (!HashPassword.Validate(request.Password, user.PasswordHash))
            {
                return Result<IssueCookieCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
            }
            else if (!user.IsAvailable || !user.IsActive)
            {
                // This check runs after the password check, so only a caller with the right
                // password learns that the account is blocked. A user must be both available and
                // active to pass.
                return Result<IssueCookieCommandResponse>.Fail(ErrorCode.AUTH_USER_INACTIVE);
            }

            // The event is handed to a queue rather than handled here, and it is reached only
            // after all three checks have passed.
            await queueTask.EnqueueAsync(new LoggedInUserCommand(user.Id, AppEnums.LogInType.Cookie));

            var response = new IssueCookieCommandResponse();
            response.Principal = await claimsFactory.CreateAsync(user);

            return Result<IssueCookieCommandResponse>.Success(response);
        }
    }
}
