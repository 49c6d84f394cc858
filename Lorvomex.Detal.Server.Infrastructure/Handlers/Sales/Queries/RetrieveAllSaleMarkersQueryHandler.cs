/*
 * Loads the sale marker rows returned by the stored procedure pos.RetrieveAllSaleMarkersQuery and
 * returns them as Id and Name pairs inside a successful result. This handler has no failure path
 * of its own.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Queries;

using Application.Features.Sales.Queries;
using Application.Features.Sales.Responses;
using DataAccess.Repositories;
using Domain.Sales.Data;
using MediatR;
using Shared.Wrappers;

public class RetrieveAllSaleMarkersQueryHandler : IRequestHandler<RetrieveAllSaleMarkersQuery, IResult<RetrieveAllSaleMarkersQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveAllSaleMarkersQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveAllSaleMarkersQueryResponse>> Handle(RetrieveAllSaleMarkersQuery request, CancellationToken cancellationToken)
    {
        var list = await this.dapperRepository.RetrieveListAsync<RetrieveAllSaleMarkersQueryDto>("pos.RetrieveAllSaleMarkersQuery");
        // A null list from the repository gives a null markers list rather than an empty one, and
        // that null is passed into the response. Any other columns on the rows are dropped.
        List<RetrieveAllSaleMarkersQueryResponse.Marker>? markers = list?.Select(SaleMarker => new RetrieveAllSaleMarkersQueryResponse.Marker
            {
                Id = SaleMarker.Id,
                Name = SaleMarker.Name,
            }).ToList();

        return Result<RetrieveAllSaleMarkersQueryResponse>.Success(new RetrieveAllSaleMarkersQueryResponse(markers));
    }
}
