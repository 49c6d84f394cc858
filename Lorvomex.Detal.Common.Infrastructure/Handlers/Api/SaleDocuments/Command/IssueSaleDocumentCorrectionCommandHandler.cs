/*
 * Sends a sale document correction to the backend API for a MediatR command and reports the
 * outcome as a Result. The request object itself is posted as JSON. A successful ApiResult becomes
 * a success Result carrying the server response. A failure becomes a message and numeric code
 * taken from the server's failure details when present, or from the raw failure text and HTTP
 * status otherwise. Any exception is logged and returned as a generic failure rather than
 * rethrown.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

using System.Net.Http.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.SaleDocuments.Command;

/// <summary>
/// Handler dla żądania IssueSaleDocumentCorrectionCommand.
/// </summary>
internal class IssueSaleDocumentCorrectionCommandHandler : IRequestHandler<IssueSaleDocumentCorrectionCommand, IResult<IssueSaleDocumentCorrectionCommandResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<IssueSaleDocumentCorrectionCommandHandler> logger;

    /// <summary>
    /// Konstruktor klasy IssueSaleDocumentCorrectionCommandHandler, który tworzy jego
    /// nową instancję z wymaganymi zależnościami.
    /// </summary>
    /// <param name="httpClientFactory">Klient HTTP użyty do wysyłania zapytań i
    /// obsługi odpowiedzi z serwera.</param>
    /// <param name="logger">Logger użyty do logowanio procesu przetwarzania zapytania.</param>
    public IssueSaleDocumentCorrectionCommandHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<IssueSaleDocumentCorrectionCommandHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    /// <inheritdoc/>
    public async Task<IResult<IssueSaleDocumentCorrectionCommandResponse>> Handle(
        IssueSaleDocumentCorrectionCommand request,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
            // The cancellation token is passed to PostAsJsonAsync, so a cancelled command ends in
            // the catch below as a logged failure.
            ApiResult<IssueSaleDocumentCorrectionCommandResponse> apiResult = await httpClient.ApiResponseAsync<IssueSaleDocumentCorrectionCommandResponse>(x =>
                x.PostAsJsonAsync("/api/SaleDocuments/Correction", request, cancellationToken));

            if (apiResult.IsSuccess)
            {
                return await Result<IssueSaleDocumentCorrectionCommandResponse>.SuccessAsync(apiResult.Result!) as IResult<IssueSaleDocumentCorrectionCommandResponse>;
            }
            else
            {
                if (apiResult.FailedResponse is null is false)
                {
                    // Server messages are preferred, and the raw FailureResult text is used only
                    // when the list is null; an empty list yields an empty string, not the
                    // fallback.
                    string? message = apiResult.FailedResponse.Messages is not null
                        ? string.Join(Environment.NewLine, apiResult.FailedResponse.Messages)
                        : apiResult.FailureResult;
                    // The server's error code wins over the HTTP status; for example, a null
                    // ErrorCode on a 400 response gives 400.
                    int statusCode = (int?)apiResult.FailedResponse.ErrorCode ?? (int)apiResult.StatusCode;
                    return await Result<IssueSaleDocumentCorrectionCommandResponse>.FailAsync(message, statusCode) as IResult<IssueSaleDocumentCorrectionCommandResponse>;
                }
                else
                {
                    // Reached when no structured failure body is available, so only the raw
                    // failure text and the HTTP status can describe the error.
                    return await Result<IssueSaleDocumentCorrectionCommandResponse>.FailAsync(apiResult.FailureResult!, (int)apiResult.StatusCode) as IResult<IssueSaleDocumentCorrectionCommandResponse>;
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas wysyłania korekty dokumentu sprzedaży do serwera");
            return await Result<IssueSaleDocumentCorrectionCommandResponse>.FailAsync();
        }
    }
}
