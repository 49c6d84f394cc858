/*
 * Returns user log-in records between two UTC dates. Handle binds @DateFromUtc and @DateToUtc and
 * calls pos.UserLogInHistory_RetrieveWithinDate. Each returned UserLogInHistoryDto is mapped to
 * RetrieveUserLogInHistoryQueryResponse.UserLogInHistory through AutoMapper and wrapped in a
 * success result.
 */
using AutoMapper;
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Data;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class RetrieveUserLogInHistoryQueryHandler : IRequestHandler<RetrieveUserLogInHistoryQuery,
    IResult<RetrieveUserLogInHistoryQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;

    public RetrieveUserLogInHistoryQueryHandler(DapperRepository dapperRepository,
        IMapper mapper)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
    }

    public async Task<IResult<RetrieveUserLogInHistoryQueryResponse>> Handle(RetrieveUserLogInHistoryQuery request,
        CancellationToken cancellationToken)
    {
        // SqlDbType.DateTime only holds dates from 1753 onward, a narrower range than .NET
        // DateTime. Both request bounds therefore pass through ToMinSqlDateTime and
        // ToMaxSqlDateTime before they are bound.
        var parameters = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@DateFromUtc", SqlDbType.DateTime)
            {
                Value = request.DateFromUtc.ToMinSqlDateTime()
            }).AddParameter(new SqlParameter("@DateToUtc", SqlDbType.DateTime)
            {
                Value = request.DateToUtc.ToMaxSqlDateTime()
            });

        var result =
            await dapperRepository.RetrieveListAsync<UserLogInHistoryDto>(
                "pos.UserLogInHistory_RetrieveWithinDate", parameters);

        // When no rows fall in the range, the result is a success with an empty list.
        return Result<RetrieveUserLogInHistoryQueryResponse>.Success(
            new RetrieveUserLogInHistoryQueryResponse(result
                .Select(x => mapper.Map<RetrieveUserLogInHistoryQueryResponse.UserLogInHistory>(x)).ToList()));
    }
}
