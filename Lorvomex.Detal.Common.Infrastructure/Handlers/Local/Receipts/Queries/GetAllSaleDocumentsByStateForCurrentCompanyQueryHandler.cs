/*
 * Loads sale documents from the local LiteDB store that are in a requested send state and belong
 * to the company currently set in ICurrentCompanyService, then maps them into the query's response
 * list. MediatR calls Handle with the query, and the handler filters the documents, pulls in
 * payments and positions, maps them with AutoMapper and wraps the list in a success Result. Any
 * exception is logged and turned into a failed Result carrying the exception message, so callers
 * check the Result instead of catching.
 */
using AutoMapper;

using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Common.Application.Features.Receipts.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Server.Shared.Wrappers;

using ILiteRepository = LiteDB.ILiteRepository;
using Response = Lorvomex.Detal.Common.Application.Features.Receipts.Queries.GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response;
using SaleDocument = Lorvomex.Detal.Common.Application.Features.Receipts.Queries.GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Receipts.Queries;
public class GetAllSaleDocumentsByStateForCurrentCompanyQueryHandler : IRequestHandler<GetAllSaleDocumentsByStateForCurrentCompanyQuery, IResult<Response>>
{
    private readonly IMapper mapper;
    private readonly ILogger<GetAllSaleDocumentsByStateForCurrentCompanyQueryHandler> logger;
    private readonly ICurrentCompanyService currentCompanyService;
    private readonly ILiteRepository repository;


    public GetAllSaleDocumentsByStateForCurrentCompanyQueryHandler(
        IMapper mapper,
        ILogger<GetAllSaleDocumentsByStateForCurrentCompanyQueryHandler> logger,
        ICurrentCompanyService currentCompanyService,
        ILiteRepository repository)
    {
        this.mapper = mapper;
        this.logger = logger;
        this.currentCompanyService = currentCompanyService;
        this.repository = repository;
    }


    public async Task<IResult<Response>> Handle(GetAllSaleDocumentsByStateForCurrentCompanyQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // The query's State is cast to ReceiptSendState so it compares with the stored value,
            // and the company filter keeps other companies' documents out. With no match the list
            // is empty, not null, and the response still succeeds.
            var documents = repository.Query<Lorvomex.Detal.Common.DAL.DTO.SaleDocument>()
                .Where(x => x.State == (ReceiptSendState)request.State && x.CompanyId == currentCompanyService.CompanyId)
                .Include(x => x.Payments)
                .Include(x => x.Positions)
                .ToList();

            return await Result<Response>.SuccessAsync(new(mapper.Map<List<SaleDocument>>(documents)));


        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania GetAllSaleDocumentsByStateForCurrentCompanyQuery");
            return await Result<Response>.FailAsync(ex.Message);
        }
    }
}
