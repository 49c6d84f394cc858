/*
 * Queries sale documents that match a search phrase, a value range and a date range. It builds a
 * GET URL from the query's fields and sends it through the named HttpClient. The server answer is
 * wrapped in the shared Result type. A success yields the deserialized documents, and a server
 * failure keeps its failure result and HTTP status. Exceptions are logged and returned as a bare
 * failure.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.SaleDocuments.Query;

internal class RetrieveAllSaleDocumentsByFiltersQueryHandler : IRequestHandler<RetrieveAllSaleDocumentsByFiltersQuery, IResult<RetrieveAllSaleDocumentsByFiltersQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveAllSaleDocumentsByFiltersQueryHandler> logger;

    public RetrieveAllSaleDocumentsByFiltersQueryHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<RetrieveAllSaleDocumentsByFiltersQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<RetrieveAllSaleDocumentsByFiltersQueryResponse>> Handle(RetrieveAllSaleDocumentsByFiltersQuery request, CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");

            // FormattableString.Invariant formats numbers with the invariant culture, so a
            // MinValue of 12.5 is sent as 12.5 and not as 12,5 under a Polish culture. Only the
            // phrase is URL-escaped, and a null phrase is sent as an empty parameter. Dates are
            // sent as day-level yyyy-MM-dd, so any time of day in MinDate or MaxDate is dropped.
            var result = await httpClient.ApiResponseAsync<RetrieveAllSaleDocumentsByFiltersQueryResponse>(x =>
                x.GetAsync(FormattableString.Invariant($"/api/SaleDocuments/ByFilters?searchingPhrase={Uri.EscapeDataString(request.SearchingPhrase ?? string.Empty)}&sorting={request.Sorting}&minValue={request.MinValue}&maxValue={request.MaxValue}&minDate={request.MinDate:yyyy-MM-dd}&maxDate={request.MaxDate:yyyy-MM-dd}"),
                    cancellationToken));

            if (result.IsSuccess)
            {
                return await Result<RetrieveAllSaleDocumentsByFiltersQueryResponse>.SuccessAsync(result.Result);
            }

            return await Result<RetrieveAllSaleDocumentsByFiltersQueryResponse>.FailAsync(result.FailureResult, (int)result.StatusCode);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Wystąpił błąd podczas pobierania dokumentów sprzedaży");
            return await Result<RetrieveAllSaleDocumentsByFiltersQueryResponse>.FailAsync();
        }
    }
}
