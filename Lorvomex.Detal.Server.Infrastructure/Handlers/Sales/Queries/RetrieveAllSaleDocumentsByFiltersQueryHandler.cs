/*
 * Answers the filtered sale-document query. The request's sorting choice, search phrase, value
 * range and date range are sent as typed SQL parameters to
 * pos.RetrieveAllSaleDocumentsByFiltersQuery, and each returned row is copied into a SaleDocument
 * entry of the response. Filtering and sorting happen in the database; this handler only passes
 * the values on and maps the fields.
 */
using MediatR;
using System.Linq;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Domain.Sales.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Queries
{
    internal class RetrieveAllSaleDocumentsByFiltersQueryHandler : IRequestHandler<RetrieveAllSaleDocumentsByFiltersQuery, IResult<RetrieveAllSaleDocumentsByFiltersQueryResponse>>
    {
        private readonly DapperRepository dapperRepository;

        public RetrieveAllSaleDocumentsByFiltersQueryHandler(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }
        public async Task<IResult<RetrieveAllSaleDocumentsByFiltersQueryResponse>> Handle(RetrieveAllSaleDocumentsByFiltersQuery request, CancellationToken cancellationToken)
        {
            // Parameter names must match the ones the database query declares, because they are
            // bound by name; request.MinValue and MaxValue go out as @MinPriceFilter and
            // @MaxPriceFilter, so the value range filters on price.
            var result = await dapperRepository.RetrieveListAsync<RetrieveAllSaleDocumentsQueryDto>(@"pos.RetrieveAllSaleDocumentsByFiltersQuery",
                new List<SqlParameter>()
                .AddParameter(new SqlParameter("@Sorting", SqlDbType.Int) { Value = request.Sorting })
                .AddParameter(new SqlParameter("@SearchingPhrase", SqlDbType.NVarChar) { Value = request.SearchingPhrase })
                .AddParameter(new SqlParameter("@MinPriceFilter", SqlDbType.Decimal) { Value = request.MinValue })
                .AddParameter(new SqlParameter("@MaxPriceFilter", SqlDbType.Decimal) { Value = request.MaxValue })
                .AddParameter(new SqlParameter("@MinDateFilter", SqlDbType.DateTime) { Value = request.MinDate })
                .AddParameter(new SqlParameter("@MaxDateFilter", SqlDbType.DateTime) { Value = request.MaxDate }));

            // The field mapping is the same as in RetrieveAllSaleDocumentQueryHandler, and a null
            // repository result gives a response with a null list.
            return Result<RetrieveAllSaleDocumentsByFiltersQueryResponse>.Success(new(result?.Select(saleDocument => new RetrieveAllSaleDocumentsByFiltersQueryResponse.SaleDocument
            {
                Id = saleDocument.Id,
                Code = saleDocument.Code,
                IssueDate = saleDocument.IssueDate,
                GrossValue = saleDocument.GrossValue,
                ContractorName = saleDocument.ContractorName,
                ContractorCode = saleDocument.ContractorCode,
                ContractorNip = saleDocument.ContractorNip
            }).ToList()));
        }
    }
}
