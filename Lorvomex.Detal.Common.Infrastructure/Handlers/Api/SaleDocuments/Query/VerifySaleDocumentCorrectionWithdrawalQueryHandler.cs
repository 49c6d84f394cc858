/*
 * Sends a withdrawal verification for a sale document correction to the backend API, for a MediatR
 * query that returns a plain Result with no payload. The request is posted as JSON through the
 * non-generic ApiResponseAsync overload. Success yields an empty success Result. A failure is
 * described by the server's structured messages and error code when available, and otherwise by
 * the raw failure text and HTTP status. Exceptions are logged and reported as a generic failure.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

using System.Net.Http.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.SaleDocuments.Query;

/// <summary>
/// Handler dla zapytania VerifySaleDocumentCorrectionWithdrawalQuery z odwoływaniem się do API.
/// </summary>
internal class VerifySaleDocumentCorrectionWithdrawalQueryHandler : IRequestHandler<VerifySaleDocumentCorrectionWithdrawalQuery, IResult>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<VerifySaleDocumentCorrectionWithdrawalQueryHandler> logger;

    /// <summary>
    /// Konstruktor klasy VerifySaleDocumentCorrectionWithdrawalQueryHandler, który tworzy jego
    /// nową instancję z wymaganymi zależnościami.
    /// </summary>
    /// <param name="httpClientFactory">Klient HTTP użyty do wysyłania zapytań i
    /// obsługi odpowiedzi z serwera.</param>
    /// <param name="logger">Logger użyty do logowanio procesu przetwarzania zapytania.</param>
    public VerifySaleDocumentCorrectionWithdrawalQueryHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<VerifySaleDocumentCorrectionWithdrawalQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    /// <inheritdoc/>
    public async Task<IResult> Handle(
        VerifySaleDocumentCorrectionWithdrawalQuery request,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
            ApiResult apiResult = await httpClient.ApiResponseAsync(x =>
                x.PostAsJsonAsync("/api/SaleDocuments/Correction/VerifyWithdrawal", request, cancellationToken));

            // Only the outcome matters here, so success returns at once without reading any
            // payload.
            if (apiResult.IsSuccess)
                return Result.Success();

            if (apiResult.FailedResponse is not null)
            {
                var message = apiResult.FailedResponse.Messages is not null
                    ? string.Join(Environment.NewLine, apiResult.FailedResponse.Messages)
                    : apiResult.FailureResult;
                // An ErrorCode from the server takes precedence; with a null ErrorCode on a 409
                // response, the code becomes 409.
                var statusCode = (int?)apiResult.FailedResponse.ErrorCode ?? (int)apiResult.StatusCode;
                return Result.Fail(message, statusCode);
            }

            // Reached only when the failure carries no structured body.
            return Result.Fail(apiResult.FailureResult, (int)apiResult.StatusCode);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas weryfikacji możliwości zwrotu dla korekty");
            // Returns a failure without a message or code; the exception appears only in the log.
            return Result.Fail();
        }
    }
}
