/*
 * Reads the company NIP that is in force today. It runs raw SQL with Dapper on the repository's
 * DbConnection instead of calling a stored procedure.
 */
using Dapper;
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class RetrieveNipQueryHandler : IRequestHandler<RetrieveNipQuery, IResult<RetrieveNipQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveNipQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveNipQueryResponse>> Handle(RetrieveNipQuery request,
        CancellationToken cancellationToken)
    {
        // A row qualifies when the server's current time lies between BeginDate and EndDate, both
        // ends inclusive. If several rows match, the first one returned is used. If none match,
        // the value is null and is still reported as success.
        const string sql = @"SELECT [NIP] FROM [SSCommon].[STCompanyData] cd WHERE [cd].[BeginDate] <= GETDATE() AND [cd].[EndDate] >= GETDATE()";
        var result = await dapperRepository.DbConnection.QueryFirstOrDefaultAsync<string>(sql);
        
        return Result<RetrieveNipQueryResponse>.Success(new RetrieveNipQueryResponse(result));
    }
}
