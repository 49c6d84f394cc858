/*
 * Answers the sale-catalog query by reading all rows from pos.RetrieveAllSaleCatalogsQuery through
 * DapperRepository and projecting each one into a Catalog that holds only its Id and Name. The
 * result is reported as a success whenever the repository call returns; exceptions from that call
 * are not caught here and reach the caller.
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
    public class RetrieveAllSaleCatalogsQueryHandler : IRequestHandler<RetrieveAllSaleCatalogsQuery, IResult<RetrieveAllSaleCatalogsQueryResponse>>
    {
        private readonly DapperRepository dapperRepository;

        public RetrieveAllSaleCatalogsQueryHandler(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }
        public async Task<IResult<RetrieveAllSaleCatalogsQueryResponse>> Handle(RetrieveAllSaleCatalogsQuery request, CancellationToken cancellationToken)
        {
            // Null is passed as the parameter list because this query takes no filters.
            var result = await dapperRepository.RetrieveListAsync<RetrieveAllSaleCatalogsQueryDto>(@"pos.RetrieveAllSaleCatalogsQuery", null);

            // A null repository result leads to a response built with a null list, not an empty
            // one.
            return Result<RetrieveAllSaleCatalogsQueryResponse>.Success(new(result?.Select(SaleCatalog => new RetrieveAllSaleCatalogsQueryResponse.Catalog
            {
                Id = SaleCatalog.Id,
                Name = SaleCatalog.Name
            }).ToList()));
        }
    }
}
