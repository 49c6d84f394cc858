/*
 * Retrieves warehouse document kinds from the server and returns them as the sale-kinds response
 * type wrapped in Result. It follows the catalog handler except for the endpoint and types. A
 * success passes the deserialized response through. A server failure returns the server messages
 * joined by newlines with the server error code. An exception is logged, and its message is
 * returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.WarehouseDocuments;

/// <summary>
/// Handler do pobierania rodzajów dokumentów WZ
/// </summary>
public class RetrieveWarehouseDocumentKindsQueryHandler : IRequestHandler<RetrieveWarehouseDocumentKindsQuery, IResult<RetrieveAllSaleKindsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveWarehouseDocumentKindsQueryHandler> logger;

    public RetrieveWarehouseDocumentKindsQueryHandler(
        IHttpClientFactory httpClientFactory,
        ILogger<RetrieveWarehouseDocumentKindsQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<RetrieveAllSaleKindsQueryResponse>> Handle(RetrieveWarehouseDocumentKindsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            using HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");

            // Wysłanie żądania do serwera
            var result = await httpClient.ApiResponseAsync<RetrieveAllSaleKindsQueryResponse>(x =>
                x.GetAsync($"api/WarehouseDocuments/Kinds", cancellationToken));

            // IsSuccess alone picks the branch, and the HTTP status code of the response is never
            // read.
            if (result.IsSuccess)
            {
                return Result<RetrieveAllSaleKindsQueryResponse>.Success(result.Result);
            }

            // An empty message list joins to an empty string, so the failure then carries only the
            // error code.
            return Result<RetrieveAllSaleKindsQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Wystąpił błąd podczas obsługiwania RetrieveWarehouseDocumentKindsQuery");
            return Result<RetrieveAllSaleKindsQueryResponse>.Fail(e.Message);
        }
    }
}
