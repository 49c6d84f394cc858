/*
 * Confirms that a scanned card belongs to the user who is already named in the request. The API
 * guard runs first. Then the ERP user whose card hash matches the scanned number is found, and the
 * identity user with that name is looked up. Last, the name must match the request's user name,
 * and the account must be available and active. Each failure returns a Result with its own
 * ErrorCode and no token data. An unknown card or a missing identity user returns UNAUTHORIZED
 * before the name comparison. So AUTH_WRONG_USER_CARD_SCANNED is returned only for a card that
 * belongs to another existing user.
 */
using MediatR;
using Microsoft.AspNetCore.Identity;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class ValidateUserByCardNumberCommandHandler(UserManager<AppUserIdentity> userManager, DapperRepository dapperRepository, IDetalApiGuard detalApiGuard) : IRequestHandler<ValidateUserByCardNumberCommand, IResult>
{
    private readonly UserManager<AppUserIdentity> userManager = userManager;
    private readonly DapperRepository dapperRepository = dapperRepository;
    private readonly IDetalApiGuard detalApiGuard = detalApiGuard;

    public async Task<IResult> Handle(ValidateUserByCardNumberCommand request, CancellationToken cancellationToken)
    {
        // Any failure here is thrown, not returned as a Result, so it skips every check below.
        detalApiGuard.ThrowIfApiNotAvailable();

        var userNameFromCardNumber = await GetUserNameByCardNumber(request.CardNumber);

        if (string.IsNullOrWhiteSpace(userNameFromCardNumber))
        {
            return Result<IssueTokenCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        var user = await userManager.FindByNameAsync(userNameFromCardNumber);

        if (user is null)
        {
            return Result<IssueTokenCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        // Case-insensitive, so a card resolving to "jan" matches a request for "JAN".
        if (!string.Equals(userNameFromCardNumber, request.UserName, StringComparison.InvariantCultureIgnoreCase))
        {
            return Result<IssueTokenCommandResponse>.Fail("Wrong card scanned. Please scan card of a logged user", ErrorCode.AUTH_WRONG_USER_CARD_SCANNED);
        }

        // Checked last, so an inactive account is reported only after the card has proved to
        // belong to that same user.
        if (!user.IsAvailable || !user.IsActive)
        {
            return Result<IssueTokenCommandResponse>.Fail("User is inactive. Please contact system administrator to activate user", ErrorCode.AUTH_USER_INACTIVE);
        }

        return Result<IssueTokenCommandResponse>.Success();
    }

    /// <summary>
    /// Returns the user name of the first ERP user whose stored card hash validates against the
    /// scanned number, or null when none does. It loads every ERP user through the stored procedure
    /// and checks them one by one, so the cost grows with the number of users.
    /// </summary>
    private async Task<string?> GetUserNameByCardNumber(string cardNumber)
    {
        var erpUsers = await dapperRepository.RetrieveListAsync<UserDto>("pos.ErpUsers_RetrieveAll", (IEnumerable<SqlParameter>?)null);

        // Users without a card hash are filtered out before hashing, so they can never match.
        var erpUser = erpUsers.Where(user => !string.IsNullOrEmpty(user.CardNumberHash)).FirstOrDefault(user => HashPassword.Validate(cardNumber, user.CardNumberHash!));

        return erpUser?.UserName;
    }
}
