/*
 * Changes the password of the signed-in user once the current password has been checked. Handle
 * gets the caller from ICurrentAppUserService and reloads their AppUser row through the
 * pos.AppUsers_RetrieveByUserId procedure. It then checks request.CurrentPassword against the
 * stored hash and saves a new hash of request.NewPassword through DapperRepository. Each failure
 * returns Result.Fail before anything is written.
 */
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Entities;
using Lorvomex.Detal.Server.Auth.Utilty;
using MediatR;
using Lorvomex.Detal.Server.Auth.Services;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class ChangeUserPasswordCommandHandler : IRequestHandler<ChangeUserPasswordCommand, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly ICurrentAppUserService currentPrincipalService;

    public ChangeUserPasswordCommandHandler(DapperRepository dapperRepository,
        ICurrentAppUserService currentPrincipalService)
    {
        this.dapperRepository = dapperRepository;
        this.currentPrincipalService = currentPrincipalService;
    }
    
    public async Task<IResult> Handle(ChangeUserPasswordCommand request,
        CancellationToken cancellationToken)
    {
        var currentUser = currentPrincipalService.User();
        // With no signed-in principal, the handler answers 401 before any database call is made.
        if (currentUser == null)
        {
            return Result.Fail("Unable to authenticate user",(int)HttpStatusCode.Unauthorized);
        }
        
        var parameters = new List<SqlParameter>();
        parameters.Add(new SqlParameter("@UserId", SqlDbType.Int)
        {
            Value = currentUser.Id
        });
        
        // The row is reloaded so the comparison uses the stored hash, not data carried on the
        // principal. A missing row gives the same 401 message as a missing principal, so callers
        // cannot tell the two cases apart.
        var user = await dapperRepository.RetrieveAsync<AppUser>(
            "pos.AppUsers_RetrieveByUserId", parameters);
        if (user == null)
        {
            return Result.Fail("Unable to authenticate user",(int)HttpStatusCode.Unauthorized);
        }
        
        // A wrong current password returns AUTH_INVALID_PASSWORD and leaves the record untouched.
        if (!HashPassword.Validate(request.CurrentPassword, user.PasswordHash))
        {
            return Result.Fail(ErrorCode.AUTH_INVALID_PASSWORD);
        }

        // ModifiedBy records the acting user. The whole reloaded record, with its other fields
        // unchanged, goes to InsertOrUpdateAsync.
        user.ModifiedBy = currentUser.Id;
        user.PasswordHash = HashPassword.Generate(request.NewPassword);
        await dapperRepository.InsertOrUpdateAsync(user);
        return Result.Success();
    }
}
