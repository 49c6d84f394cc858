/*
 * Fetches the list of correction reasons from the server's sale-documents API through the named
 * HttpClient and wraps the outcome in the shared Result type. MediatR invokes Handle for a
 * RetrieveAllCorrectionReasonQuery, and no data from the query is used here. A success returns the
 * deserialized response. A server failure returns the failure result together with the HTTP status
 * code. A thrown exception is logged and turned into a bare failure, so callers get a result
 * instead of an exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.SaleDocuments.Query;

/// <summary>
/// Handler do pobierania powodów korekty
/// </summary>
public class RetrieveAllCorrectionReasonQueryHandler : IRequestHandler<RetrieveAllCorrectionReasonQuery, IResult<RetrieveAllCorrectionReasonQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveAllCorrectionReasonQueryHandler> logger;

    public RetrieveAllCorrectionReasonQueryHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<RetrieveAllCorrectionReasonQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<RetrieveAllCorrectionReasonQueryResponse>> Handle(RetrieveAllCorrectionReasonQuery request, CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");

            // ApiResponseAsync runs the GET and exposes IsSuccess, Result, FailureResult and
            // StatusCode, which the branches below read.
            var result = await httpClient.ApiResponseAsync<RetrieveAllCorrectionReasonQueryResponse>(x =>
                x.GetAsync($"/api/SaleDocuments/CorrectionReasons", cancellationToken));

            if (result.IsSuccess)
            {
                return await Result<RetrieveAllCorrectionReasonQueryResponse>.SuccessAsync(result.Result);
            }

            // The status enum is cast to int, so a 404 response reaches the caller as the number
            // 404 alongside the failure result.
            return await Result<RetrieveAllCorrectionReasonQueryResponse>.FailAsync(result.FailureResult, (int)result.StatusCode);
        }
        catch (Exception e)
        {
            // This catches exceptions from creating the client, sending the request or reading the
            // response. FailAsync is called with no arguments, so the exception's details reach
            // only the log.
            logger.LogError(e, "Wystąpił błąd podczas pobierania powodów korekty");
            return await Result<RetrieveAllCorrectionReasonQueryResponse>.FailAsync();
        }
    }
}
