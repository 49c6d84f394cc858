/*
 * Answers the unfiltered sale-document query by reading every document from
 * pos.RetrieveAllSaleDocumentQuery. It copies each row's identifier, code, issue date, gross value
 * and contractor name, code and NIP into the response. It reads rows into
 * RetrieveAllSaleDocumentsQueryDto, the same type the filtered handler uses, so a change to that
 * type affects both handlers.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Domain.Sales.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Queries
{
    internal class RetrieveAllSaleDocumentQueryHandler : IRequestHandler<RetrieveAllSaleDocumentsQuery, IResult<RetrieveAllSaleDocumentsQueryResponse>>
    {
        private readonly DapperRepository dapperRepository;

        public RetrieveAllSaleDocumentQueryHandler(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }
        public async Task<IResult<RetrieveAllSaleDocumentsQueryResponse>> Handle(RetrieveAllSaleDocumentsQuery request, CancellationToken cancellationToken)
        {
            // The null argument means no parameters are sent, so every document the query returns
            // is included.
            var result = await dapperRepository.RetrieveListAsync<RetrieveAllSaleDocumentsQueryDto>(@"pos.RetrieveAllSaleDocumentQuery", null);

            // Row order from the database is kept, and a null result gives a response with a null
            // list.
            return Result<RetrieveAllSaleDocumentsQueryResponse>.Success(new(result?.Select(saleDocument => new RetrieveAllSaleDocumentsQueryResponse.SaleDocument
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
