/*
 * Answers the warehouse query by reading rows from pos.RetrieveAllWarehousesQuery through the
 * Dapper repository. It copies the Id, Code and Name of each row into a Warehouse response item
 * and returns the list wrapped in a success result.
 */
using MediatR;

using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Domain.Common.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;
public class RetrieveAllWarehousesQueryHandler : IRequestHandler<RetrieveAllWarehousesQuery, IResult<RetrieveAllWarehousesQueryReponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveAllWarehousesQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveAllWarehousesQueryReponse>> Handle(RetrieveAllWarehousesQuery request, CancellationToken cancellationToken)
    {
        var resultDto = await this.dapperRepository.RetrieveListAsync<RetrieveAllWarehousesQueryDto>("pos.RetrieveAllWarehousesQuery");

        // Because Select is null-conditional, a null row list from the repository passes through
        // as a null list in the response, while an empty list stays empty.
        var result = new RetrieveAllWarehousesQueryReponse(resultDto?.Select(vatRate => new RetrieveAllWarehousesQueryReponse.Warehouse
        {
            Id = vatRate.Id,
            Code = vatRate.Code,
            Name = vatRate.Name
        }).ToList());

        return Result<RetrieveAllWarehousesQueryReponse>.Success(result);
    }
}
