/*
 * Retrieves warehouse document catalogs from the server through the named HttpClient and returns
 * them as the sale-catalog response type wrapped in Result. Unlike the sale-document handlers, it
 * uses the synchronous Success and Fail factories inside the async method. A server failure joins
 * all server messages into one text and pairs it with the server error code. An exception is
 * logged, and its message is returned to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.WarehouseDocuments;

/// <summary>
/// Handler do pobierania katalogów dokumentów WZ
/// </summary>
public class RetrieveWarehouseDocumentCatalogsQueryHandler : IRequestHandler<RetrieveWarehouseDocumentCatalogsQuery, IResult<RetrieveAllSaleCatalogsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveWarehouseDocumentCatalogsQueryHandler> logger;

    public RetrieveWarehouseDocumentCatalogsQueryHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<RetrieveWarehouseDocumentCatalogsQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<RetrieveAllSaleCatalogsQueryResponse>> Handle(RetrieveWarehouseDocumentCatalogsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");

            // Wysłanie żądania do serwera
            var result = await httpClient.ApiResponseAsync<RetrieveAllSaleCatalogsQueryResponse>(x =>
                x.GetAsync($"api/WarehouseDocuments/Catalogs", cancellationToken));

            if (result.IsSuccess)
            {
                return Result<RetrieveAllSaleCatalogsQueryResponse>.Success(result.Result);
            }

            // Messages are joined one per line, so the two messages "A" and "B" become "A", a
            // newline, then "B". Only the server's ErrorCode is passed on, not the HTTP status
            // code.
            return Result<RetrieveAllSaleCatalogsQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Wystąpił błąd podczas obsługiwania RetrieveWarehouseDocumentCatalogsQuery");
            // The exception's own message is returned to the caller as well as logged. The issue
            // handler hides it behind a fixed text.
            return Result<RetrieveAllSaleCatalogsQueryResponse>.Fail(e.Message);
        }
    }
}
