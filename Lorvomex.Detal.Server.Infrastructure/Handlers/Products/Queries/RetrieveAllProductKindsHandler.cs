/*
 * Loads every product kind from the stored procedure "pos.RetrieveAllProductKindsQuery" and
 * returns them as a success result. Rows bind directly to the response's nested Kind type, and the
 * request's contents are not read.
 */
using AutoMapper;
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveAllProductKindsQueryHandler : IRequestHandler<RetrieveAllProductKindsQuery, IResult<RetrieveAllProductKindsQueryResponse>>
{
    private readonly Detal.DataAccess.Repositories.DapperRepository dapperRepository;
    private readonly IMapper mapper;

    public RetrieveAllProductKindsQueryHandler(Detal.DataAccess.Repositories.DapperRepository dapperRepository, IMapper mapper)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
    }

    public async Task<IResult<RetrieveAllProductKindsQueryResponse>> Handle(RetrieveAllProductKindsQuery request, CancellationToken cancellationToken)
    {
        // The call takes no parameters, and row columns must match the properties of the Kind
        // type.
        var data = await this.dapperRepository.RetrieveListAsync<RetrieveAllProductKindsQueryResponse.Kind>("pos.RetrieveAllProductKindsQuery");

        // Even when the procedure yields no rows, the handler reports success, with an empty list.
        return Result<RetrieveAllProductKindsQueryResponse>.Success(new RetrieveAllProductKindsQueryResponse(data));
    }
}
