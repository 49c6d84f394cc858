/*
 * Loads one ERP user by id through pos.ErpUsers_RetrieveByUserId. The UserDto is mapped straight
 * onto RetrieveUserQueryResponse with AutoMapper.
 */
using AutoMapper;
using MediatR;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class RetrieveUserQueryHandler : IRequestHandler<RetrieveUserQuery, IResult<RetrieveUserQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;

    public RetrieveUserQueryHandler(DapperRepository dapperRepository,
        IMapper mapper)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
    }

    public async Task<IResult<RetrieveUserQueryResponse>> Handle(RetrieveUserQuery request,
        CancellationToken cancellationToken)
    {
        // The id is bound as SqlDbType.Int to match the procedure's @UserId parameter.
        var parameters = new List<SqlParameter>().AddParameter(new SqlParameter("@UserId", SqlDbType.Int)
        {
            Value = request.UserId
        });
        var result =
            await dapperRepository.RetrieveAsync<UserDto>("pos.ErpUsers_RetrieveByUserId", parameters);

        // A missing row returns a failure carrying only a 404 code and no message. A found row is
        // mapped and returned as success.
        if (result == null)
        {
            return Result<RetrieveUserQueryResponse>.Fail((int)HttpStatusCode.NotFound);
        }

        return Result<RetrieveUserQueryResponse>.Success(mapper.Map<RetrieveUserQueryResponse>(result));
    }
}
