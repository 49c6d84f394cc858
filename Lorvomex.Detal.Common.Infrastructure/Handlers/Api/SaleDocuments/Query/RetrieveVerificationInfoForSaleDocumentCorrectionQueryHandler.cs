/*
 * Retrieves verification information for correcting a sale document from the backend API through a
 * MediatR query. The document id and the service-only flag from the request are sent as
 * query-string parameters of a single GET. The ApiResult is mapped to a success Result with the
 * response, or to a failure Result with the raw failure text and HTTP status. Any exception is
 * logged and turned into a generic failure.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;


namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.SaleDocuments.Query;

/// <summary>
/// Handler dla zapytania RetrieveVerificationInfoForSaleDocumentCorrectionQuery z odwoływaniem się do API.
/// </summary>
internal class RetrieveVerificationInfoForSaleDocumentCorrectionQueryHandler : IRequestHandler<RetrieveVerificationInfoForSaleDocumentCorrectionQuery, IResult<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveVerificationInfoForSaleDocumentCorrectionQueryHandler> logger;

    /// <summary>
    /// Konstruktor klasy RetrieveVerificationInfoForSaleDocumentCorrectionQueryHandler, który tworzy jego
    /// nową instancję z wymaganymi zależnościami.
    /// </summary>
    /// <param name="httpClientFactory">Klient HTTP użyty do wysyłania zapytań i
    /// obsługi odpowiedzi z serwera.</param>
    /// <param name="logger">Logger użyty do logowanio procesu przetwarzania zapytania.</param>
    public RetrieveVerificationInfoForSaleDocumentCorrectionQueryHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<RetrieveVerificationInfoForSaleDocumentCorrectionQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    /// <inheritdoc/>
    public async Task<IResult<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>> Handle(
        RetrieveVerificationInfoForSaleDocumentCorrectionQuery request,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
            // Interpolation formats a bool as True or False, so an id of 42 with the flag set
            // gives ?id=42&hasOnlyServicePositions=True.
            ApiResult<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse> apiResult = await httpClient.ApiResponseAsync<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>(x =>
                x.GetAsync($"/api/SaleDocuments/VerificationInfo?id={request.SaleDocumentId}&hasOnlyServicePositions={request.HasOnlyServicePositions}", cancellationToken));

            // On failure, only FailureResult and the HTTP status reach the caller; structured
            // server messages are not inspected.
            return apiResult.IsSuccess
                ? await Result<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>.SuccessAsync(apiResult.Result!) as IResult<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>
                : await Result<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>.FailAsync(
                    message: apiResult.FailureResult!,
                    code: (int)apiResult.StatusCode) as IResult<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>;
        }
        catch (Exception ex)
        {
            // The log text matches the one in the single-document query handler, so log readers
            // must rely on the logger category to tell the two apart.
            logger.LogError(ex, "Wystąpił błąd podczas pobierania dokumentu sprzedaży");
            return await Result<RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse>.FailAsync();
        }
    }
}
