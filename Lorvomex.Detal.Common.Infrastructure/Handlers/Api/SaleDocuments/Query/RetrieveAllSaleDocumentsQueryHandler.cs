/*
 * Retrieves every sale document from the backend API for a MediatR query. One GET is sent through
 * a named client with the caller's cancellation token. A successful ApiResult becomes a success
 * Result with the response, and an unsuccessful one becomes a failure Result carrying only the raw
 * failure text and the HTTP status code. Exceptions are logged and returned as a failure with no
 * arguments.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;


namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.SaleDocuments.Query;

/// <summary>
/// Handler dla zapytania RetrieveAllSaleDocumentsQuery z odwoływaniem się do API
/// </summary>
public class RetrieveAllSaleDocumentsQueryHandler : IRequestHandler<RetrieveAllSaleDocumentsQuery, IResult<RetrieveAllSaleDocumentsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveAllSaleDocumentsQueryHandler> logger;

    /// <summary>
    /// Konstruktor klasy RetrieveAllSaleDocumentsQueryHandler, który tworzy jego
    /// nową instancję z wymaganymi zależnościami.
    /// </summary>
    /// <param name="httpClientFactory">Klient HTTP użyty do wysyłania zapytań i
    /// obsługi odpowiedzi z serwera.</param>
    /// <param name="logger">Logger użyty do logowanio procesu przetwarzania zapytania.</param>
    public RetrieveAllSaleDocumentsQueryHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<RetrieveAllSaleDocumentsQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    /// <inheritdoc/>
    public async Task<IResult<RetrieveAllSaleDocumentsQueryResponse>> Handle(
        RetrieveAllSaleDocumentsQuery request,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
            // The client created just above is scoped by using to this try block, so it is
            // disposed before the catch runs.
            ApiResult<RetrieveAllSaleDocumentsQueryResponse> apiResult = await httpClient.ApiResponseAsync<RetrieveAllSaleDocumentsQueryResponse>(x =>
                    x.GetAsync("/api/SaleDocuments", cancellationToken));

            // Unlike the correction handler, this one does not read structured FailedResponse
            // messages; for example, a 404 reply yields a failure with code 404 and the text in
            // FailureResult.
            return apiResult.IsSuccess
                ? await Result<RetrieveAllSaleDocumentsQueryResponse>.SuccessAsync(apiResult.Result!) as IResult<RetrieveAllSaleDocumentsQueryResponse>
                : await Result<RetrieveAllSaleDocumentsQueryResponse>.FailAsync(
                    message: apiResult.FailureResult!,
                    code: (int)apiResult.StatusCode) as IResult<RetrieveAllSaleDocumentsQueryResponse>;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas pobierania dokumentów sprzedaży");
            // No message or code is passed, so the caller cannot tell which exception occurred;
            // the details exist only in the log.
            return await Result<RetrieveAllSaleDocumentsQueryResponse>.FailAsync();
        }
    }
}
