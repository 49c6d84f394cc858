/*
 * Checks whether the user identified by a card number holds a given permission. The card number is
 * matched against each user's stored card hash from pos.ErpUsers_RetrieveAll. The matching user
 * name is then loaded through the Identity UserManager, and unavailable or inactive users are
 * refused. Finally the permission list from IAppUserPermissionManager decides the result.
 */
using System.Data.SqlClient;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Auth.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class HasPermissionByCardNumberHandler : IRequestHandler<HasPermissionByCardNumberQuery, IResult>
{
    private readonly UserManager<AppUserIdentity> userManager;
    private readonly IAppUserPermissionManager appUserPermissionManager;
    private readonly IDapperRepository dapperRepository;

    public HasPermissionByCardNumberHandler(
        UserManager<AppUserIdentity> userManager,
        IAppUserPermissionManager appUserPermissionManager,
        IDapperRepository dapperRepository)
    {
        this.userManager = userManager;
        this.appUserPermissionManager = appUserPermissionManager;
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult> Handle(HasPermissionByCardNumberQuery request, CancellationToken cancellationToken)
    {
        // A card number that matches no stored hash gives an empty name and the same UNAUTHORIZED
        // failure as a missing Identity user, so callers cannot tell the two cases apart.
        var userName = await FindUserNameByCardNumber(request.CardNumber);
        if (string.IsNullOrWhiteSpace(userName))
        {
            return Result<Application.Features.Auth.Responses.IssueTokenCommandResponse>
                .Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        var user = await userManager.FindByNameAsync(userName);
        if (user == null)
        {
            return Result<Application.Features.Auth.Responses.IssueTokenCommandResponse>
                .Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        // Both flags must be true; if either is false the result is AUTH_USER_INACTIVE, and
        // permissions are never read.
        if (!user.IsAvailable || !user.IsActive)
        {
            return Result<Application.Features.Auth.Responses.IssueTokenCommandResponse>
                .Fail("User is inactive. Please contact system administrator to activate user", ErrorCode.AUTH_USER_INACTIVE);
        }

        var permissions = await appUserPermissionManager.RetrieveAsync(user.Id);
        // One entry with the requested permission and HasAccess set is enough. An empty list, or
        // entries whose HasAccess is false, give AUTH_INSUFFICIENT_PERMISSION.
        var hasPermission = permissions.Any(x => x.Permission == request.Permission && x.HasAccess);
        if (hasPermission)
        {
            return Result<HasPermissionByCardNumberQuery>.Success();
        }

        return Result<HasPermissionByCardNumberQuery>.Fail(
            "User does not have access to selected permission", ErrorCode.AUTH_INSUFFICIENT_PERMISSION);
    }

    private async Task<string?> FindUserNameByCardNumber(string cardNumber)
    {
        var list = await dapperRepository.RetrieveListAsync<UserDto>("pos.ErpUsers_RetrieveAll");
        // Users without a card hash are skipped before validation. The first user whose hash
        // validates wins, so the procedure's row order decides between duplicates.
        var cardUsers = list.Where(user => !string.IsNullOrEmpty(user.CardNumberHash));
        var cardUser = cardUsers.FirstOrDefault(user => HashPassword.Validate(cardNumber, user.CardNumberHash));
        return cardUser?.UserName;
    }
}
