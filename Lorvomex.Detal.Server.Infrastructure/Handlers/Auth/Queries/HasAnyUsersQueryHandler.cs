using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data.SqlClient;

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
            var users = await dapperRepository.RetrieveListAsync<Server.Auth.Data.UserDto>("pos.ErpUsers_RetrieveAll")
                        ?? new List<Server.Auth.Data.UserDto>();

            return users.Any(x => x.AppId != null) ? Result.Success() : Result.Fail(code: 23427);
        }
        catch (SqlException ex)
        {
            logger.LogCritical(ex, "Błąd połączenia z bazą danych");

            if (ex.Number == 4060)
                return Result.Fail(ex.Message, 23500);

            if (ex.Number > 0)
                return Result.Fail(ex.Message, 23500);

            return Result.Fail(code: 23426);
        }
        catch (Exception ex)
        {
            logger.LogCritical(ex, "Błąd połączenia z bazą danych");
            return Result.Fail(code: 23500);
        }
    }
}
