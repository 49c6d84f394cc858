/*
 * Sets a new card number for the user named in request.UserId, who need not be the caller. When a
 * number is supplied, it is first rejected if it matches any other user's stored card hash. Next
 * the target's AppUser row is loaded, or built if absent, given a hash of the new number and saved
 * through InsertOrUpdateAsync. UpdateUserSecurityStampCommand for that user is published only
 * after the save has finished.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Auth.Entities;
using Lorvomex.Detal.Server.Auth.Utilty;
using MediatR;
using Lorvomex.Detal.Server.Auth.Services;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class ForceChangeUserCardCommandHandler : IRequestHandler<ForceChangeUserCardCommand, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMediator mediator;
    private readonly ICurrentAppUserService currentPrincipalService;

    public ForceChangeUserCardCommandHandler(DapperRepository dapperRepository,
        IMediator mediator,
        ICurrentAppUserService currentPrincipalService)
    {
        this.dapperRepository = dapperRepository;
        this.mediator = mediator;
        this.currentPrincipalService = currentPrincipalService;
    }
    
    public async Task<IResult> Handle(ForceChangeUserCardCommand request,
        CancellationToken cancellationToken)
    {
        // A null or empty number skips the uniqueness check altogether.
        if (!string.IsNullOrEmpty(request.NewCardNumber))
        {
            var users = await dapperRepository.RetrieveListAsync<UserDto>(
                "pos.ErpUsers_RetrieveAll", null);
            // Each stored card hash is tested in turn with HashPassword.Validate rather than
            // looked up directly, so the cost grows with the number of users who have a card. The
            // target's own hash is excluded, so re-entering that user's current number passes.
            if (users.Where(user => user.UserId != request.UserId && !string.IsNullOrEmpty(user.CardNumberHash))
                .Any(user => HashPassword.Validate(request.NewCardNumber, user.CardNumberHash)))
            {
                return Result.Fail(ErrorCode.AUTH_CARD_NUMBER_ALREADY_USED);
            }
        }
        
        // The caller may be null here. CreatedBy and ModifiedBy then end up null instead of the
        // handler failing.
        var currentUser = currentPrincipalService.User();
        var parameters = new List<SqlParameter>().AddParameter(new SqlParameter("@UserId", SqlDbType.Int)
        {
            Value = request.UserId
        });
        var user =
            await dapperRepository.RetrieveAsync<AppUser>(
                "pos.AppUsers_RetrieveByUserId", parameters);
        
        // When the target has no AppUser row, a new one is built with both hash fields filled from
        // HashPassword.Generate. The card hash is replaced below; the password hash is kept.
        user ??= new AppUser()
        {
            CreatedBy = currentUser?.Id,
            PasswordHash = HashPassword.Generate(string.Empty),
            CardNumberHash = HashPassword.Generate(string.Empty)
        };

        user.ModifiedBy = currentUser?.Id;
        // UserId is set on both paths because the newly built record does not carry it.
        user.UserId = request.UserId;
        user.CardNumberHash = HashPassword.Generate(request.NewCardNumber);

        await dapperRepository.InsertOrUpdateAsync(user);
        await mediator.Publish(new UpdateUserSecurityStampCommand(request.UserId), cancellationToken);
        return Result.Success();
    }
}
