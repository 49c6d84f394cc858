/*
 * Returns stock rows for one product by passing its id to a stored procedure and wrapping the rows
 * in a successful result.
 */
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Extensions;
using MediatR;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductStocksByIdQueryHandler : IRequestHandler<RetrieveProductStocksByIdQuery, IResult<RetrieveProductStocksByIdQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMediator mediator;

    public RetrieveProductStocksByIdQueryHandler(DapperRepository dapperRepository, IMediator mediator)
    {
        this.dapperRepository = dapperRepository;
        this.mediator = mediator;
    }

    public async Task<IResult<RetrieveProductStocksByIdQueryResponse>> Handle(RetrieveProductStocksByIdQuery request, CancellationToken cancellationToken)
    {
        // The procedure receives only @ProductId, with no warehouse filter, so the rows are
        // whatever stock entries it returns for that product. No error is produced here for an
        // unknown id; the result is still a success wrapping whatever list the repository returns.
        var data = await dapperRepository.RetrieveListAsync<RetrieveProductStocksByIdQueryResponse.ProductStocks>("pos.RetrieveAllStocksForProduct",
            new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@ProductId", System.Data.SqlDbType.Int, request.Id));
        return Result<RetrieveProductStocksByIdQueryResponse>.Success(new RetrieveProductStocksByIdQueryResponse(data));
    }
}
