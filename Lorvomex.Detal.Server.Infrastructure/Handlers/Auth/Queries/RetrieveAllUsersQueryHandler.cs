/*
 * Returns every ERP user as a list of response entries. Handle calls pos.ErpUsers_RetrieveAll with
 * no parameters and maps each UserDto to RetrieveAllUsersQueryResponse.ErpUser through AutoMapper.
 * The list is always wrapped in a success result.
 */
using AutoMapper;
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class RetrieveAllUsersQueryHandler : IRequestHandler<RetrieveAllUsersQuery, IResult<RetrieveAllUsersQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;

    public RetrieveAllUsersQueryHandler(DapperRepository dapperRepository,
        IMapper mapper)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
    }

    public async Task<IResult<RetrieveAllUsersQueryResponse>> Handle(RetrieveAllUsersQuery request,
        CancellationToken cancellationToken)
    {
        var result =
            await dapperRepository.RetrieveListAsync<UserDto>("pos.ErpUsers_RetrieveAll", null);

        // If the repository returns null, the response carries a null list, not a failure. An
        // empty list stays empty.
        return Result<RetrieveAllUsersQueryResponse>.Success(
            new RetrieveAllUsersQueryResponse(result
                ?.Select(x => mapper.Map<RetrieveAllUsersQueryResponse.ErpUser>(x))?.ToList()));
    }
}
