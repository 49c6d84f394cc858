/*
 * Answers the sale-kind query by reading all rows from pos.RetrieveAllSaleKindsQuery through
 * DapperRepository. Each row becomes a Kind carrying its Id and Name, and the list is wrapped in a
 * success result.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Domain.Sales.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Queries
{
    public class RetrieveAllSaleKindsQueryHandler : IRequestHandler<RetrieveAllSaleKindsQuery, IResult<RetrieveAllSaleKindsQueryResponse>>
    {
        private readonly DapperRepository dapperRepository;

        public RetrieveAllSaleKindsQueryHandler(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }
        public async Task<IResult<RetrieveAllSaleKindsQueryResponse>> Handle(RetrieveAllSaleKindsQuery request, CancellationToken cancellationToken)
        {
            // No parameters are sent, so every kind the query returns is listed.
            var result = await dapperRepository.RetrieveListAsync<RetrieveAllSaleKindsQueryDto>(@"pos.RetrieveAllSaleKindsQuery", null);

            // A null result yields a response with a null list; otherwise rows keep their database
            // order.
            return Result<RetrieveAllSaleKindsQueryResponse>.Success(new(result?.Select(SaleKind => new RetrieveAllSaleKindsQueryResponse.Kind
            {
                Id = SaleKind.Id,
                Name = SaleKind.Name
            }).ToList()));
        }
    }
}
