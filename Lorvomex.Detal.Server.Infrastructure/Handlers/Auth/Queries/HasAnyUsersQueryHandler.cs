/*
 * Reports whether at least one user has a linked application account. It loads every row from the
 * pos.ErpUsers_RetrieveAll procedure through the Dapper repository and checks each row's AppId.
 * Database exceptions are logged as critical and turned into failure codes rather than rethrown.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class HasAnyUsersQueryHandler : IRequestHandler<HasAnyUsersQuery, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly ILogger<HasAnyUsersQueryHandler> logger;

    public HasAnyUsersQueryHandler(DapperRepository dapperRepository, ILogger<HasAnyUsersQueryHandler> logger)
    {
        this.dapperRepository = dapperRepository;
        this.logger = logger;
    }

    public async Task<IResult> Handle(HasAnyUsersQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // A null list from the repository is replaced with an empty one, so the check below
            // fails with AUTH_ADMIN_NOT_INITIALIZED instead of throwing.
            var users = await dapperRepository.RetrieveListAsync<Server.Auth.Data.UserDto>("pos.ErpUsers_RetrieveAll")
                        ?? new List<Server.Auth.Data.UserDto>();

            return users.Any(x => x.AppId != null) ? Result.Success() : Result.Fail(code: ErrorCode.AUTH_ADMIN_NOT_INITIALIZED);
        }
        catch (SqlException ex)
        {
            logger.LogCritical(ex, "Błąd połączenia z bazą danych");

            // Any SqlException with a positive Number, 4060 included, yields
            // AUTH_SQL_NOT_RESPONDING with the exception message; a Number of zero or below falls
            // through to AUTH_SERVER_NOT_INITIALIZED.
            if (ex.Number == 4060)
                return Result.Fail(ex.Message, ErrorCode.AUTH_SQL_NOT_RESPONDING);

            if (ex.Number > 0)
                return Result.Fail(ex.Message, ErrorCode.AUTH_SQL_NOT_RESPONDING);

            return Result.Fail(code: ErrorCode.AUTH_SERVER_NOT_INITIALIZED);
        }
        catch (Exception ex)
        {
            // Exceptions other than SqlException are also reported as AUTH_SQL_NOT_RESPONDING, but
            // without the message.
            logger.LogCritical(ex, "Błąd połączenia z bazą danych");
            return Result.Fail(code: ErrorCode.AUTH_SQL_NOT_RESPONDING);
        }
    }
}
