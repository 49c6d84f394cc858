/*
 * Retrieves the list of gift cards from the backend API in answer to a MediatR query. Handle
 * creates a named HTTP client, issues one GET, and turns the wrapped ApiResult into the
 * application Result: the payload on success, or the server's messages and error code on failure.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

/// <summary>
/// Handler dla zapytania RetrieveAllGiftCardsQuery z odwoływaniem się do API.
/// </summary>
public class RetrieveAllGiftCardsQueryHandler : IRequestHandler<RetrieveAllGiftCardsQuery, IResult<RetrieveAllGiftCardsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    /// <summary>
    /// Konstruktor klasy RetrieveAllGiftCardsQueryHandler.
    /// </summary>
    /// <param name="httpClientFactory">Fabryka klienta HTTP użyta do wysyłania zapytań i obsługi odpowiedzi z serwera.</param>
    public RetrieveAllGiftCardsQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    /// <inheritdoc/>
    public async Task<IResult<RetrieveAllGiftCardsQueryResponse>> Handle(
        RetrieveAllGiftCardsQuery request,
        CancellationToken cancellationToken)
    {
        HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
        try
        {
            ApiResult<RetrieveAllGiftCardsQueryResponse> apiResult = await httpClient.ApiResponseAsync<RetrieveAllGiftCardsQueryResponse>(x =>
                x.GetAsync("/api/Products/GiftCards"));

            // Failure messages are joined one per line, so a response with two messages yields a
            // two-line failure text.
            return apiResult.IsSuccess
                ? Result<RetrieveAllGiftCardsQueryResponse>.Success(apiResult.Result!)
                : Result<RetrieveAllGiftCardsQueryResponse>.Fail(
                    string.Join(Environment.NewLine, apiResult.FailedResponse!.Messages!),
                    apiResult.FailedResponse!.ErrorCode);
        }
        finally
        {
            // There is no catch here, so an exception thrown by the request still reaches the
            // caller, but only after this finally block has disposed the client.
            httpClient?.Dispose();
        }
    }
}
