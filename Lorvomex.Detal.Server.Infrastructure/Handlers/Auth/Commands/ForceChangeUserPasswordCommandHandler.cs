/*
 * Sets a new password for the user id in the command, and creates that user's record when the
 * lookup finds none. The handler reads the row through a stored procedure, fills in audit fields
 * from the current user, replaces the password hash and writes the row back with an
 * insert-or-update. After that it publishes a security stamp command for the same user id. It
 * returns success once these awaited calls finish.
 */
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Entities;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Auth.Utilty;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class ForceChangeUserPasswordCommandHandler : IRequestHandler<ForceChangeUserPasswordCommand, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMediator mediator;
    private readonly ICurrentAppUserService currentPrincipalService;

    public ForceChangeUserPasswordCommandHandler(DapperRepository dapperRepository, IMediator mediator, ICurrentAppUserService currentPrincipalService)
    {
        this.dapperRepository = dapperRepository;
        this.mediator = mediator;
        this.currentPrincipalService = currentPrincipalService;
    }

    public async Task<IResult> Handle(ForceChangeUserPasswordCommand request, CancellationToken cancellationToken)
    {
        var currentUser = currentPrincipalService.User();

        var parameters = new List<SqlParameter>()
        {
            new SqlParameter("@UserId", System.Data.SqlDbType.Int) {Value = request.UserId }
        };

        // The lookup is keyed only by UserId, and a null result means no row exists yet for that
        // id.
        var entity = await dapperRepository.RetrieveAsync<AppUser>("pos.AppUsers_RetrieveByUserId", parameters);
        if (entity is null)
        {
            // A new record gets its creator and generated placeholder hashes for both password and
            // card number. The password hash is replaced just below, but the card number hash
            // keeps the placeholder.
            entity = new()
            {
                CreatedBy = currentUser?.Id,
                PasswordHash = HashPassword.Generate(string.Empty),
                CardNumberHash = HashPassword.Generate(string.Empty),
            };
        }

        // These assignments run for found and new records alike, so a new record gets its UserId
        // here, and ModifiedBy stays null when no current user is available.
        entity.ModifiedBy = currentUser?.Id;
        entity.UserId = request.UserId;
        entity.PasswordHash = HashPassword.Generate(request.NewPassword);

        await dapperRepository.InsertOrUpdateAsync(entity);
        // This is published only after the write has been awaited, and the cancellation token is
        // passed only to this call.
        await mediator.Publish(new UpdateUserSecurityStampCommand(request.UserId), cancellationToken);

        return Result.Success();
    }
}
