/*
 * Issues a warehouse document on the server by posting the whole command as JSON, then maps the
 * answer onto the shared Result type. On success the server's response is returned. On failure the
 * server's own messages and error code are passed on when they exist; otherwise a fixed retry
 * message with the HTTP status is used. Exceptions during the call are logged and turned into a
 * generic failure message, so the caller receives a result and not a thrown exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using System.Net.Http.Json;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.WarehouseDocuments;

/// <summary>
/// Handler do wystawiania WZ na serwerze
/// </summary>
public class IssueWarehouseDocumentServerCommandHandler : IRequestHandler<IssueWarehouseDocumentCommand, IResult<IssueWarehouseDocumentCommandResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<IssueWarehouseDocumentServerCommandHandler> logger;

    public IssueWarehouseDocumentServerCommandHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<IssueWarehouseDocumentServerCommandHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<IssueWarehouseDocumentCommandResponse>> Handle(IssueWarehouseDocumentCommand request, CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");

            // Wysłanie żądania do serwera
            var result = await httpClient.ApiResponseAsync<IssueWarehouseDocumentCommandResponse>(x =>
                x.PostAsJsonAsync($"/api/WarehouseDocuments",
                    request,
                    cancellationToken: cancellationToken));

            if (result.IsSuccess)
            {
                return await Result<IssueWarehouseDocumentCommandResponse>.SuccessAsync(result.Result);
            }
            else if (result.FailedResponse?.Messages?.Count > 0)
            {
                // This branch needs at least one message. A null FailedResponse, null Messages or
                // an empty list falls through to the generic branch. A server ErrorCode takes
                // priority over the HTTP status, so a server code sent on a 400 response is
                // returned in place of 400.
                return await Result<IssueWarehouseDocumentCommandResponse>.FailAsync(
                    result.FailedResponse.Messages.ToList(),
                    result.FailedResponse.ErrorCode ?? (int)result.StatusCode);
            }
            else
            {
                return await Result<IssueWarehouseDocumentCommandResponse>.FailAsync(
                    "Nie udało się wystawić dokumentu WZ. Spróbuj ponownie.",
                    (int)result.StatusCode);
            }
        }
        catch (Exception e)
        {
            // The full exception goes only to the log, and the caller receives a fixed text,
            // unlike the catalog and kind handlers, which return e.Message.
            logger.LogError(e, "Błąd podczas wysyłania WZ do serwera");
            return await Result<IssueWarehouseDocumentCommandResponse>.FailAsync("Nie udało się wysłać WZ do serwera.");
        }
    }
}
