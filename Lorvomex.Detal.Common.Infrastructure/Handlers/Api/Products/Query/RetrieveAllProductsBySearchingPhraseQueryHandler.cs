/*
 * Runs a plain phrase search: the phrase is URL-escaped into a single query parameter of a GET.
 * The reply is then converted to a success or failure Result for the MediatR pipeline.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveAllProductsBySearchingPhraseQueryHandler : IRequestHandler<RetrieveProductsBySearchingPhraseQuery,
    IResult<RetrieveProductsBySearchingPhraseQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveAllProductsBySearchingPhraseQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveProductsBySearchingPhraseQueryResponse>> Handle(
        RetrieveProductsBySearchingPhraseQuery request, CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

        // The caller's cancellation token is passed to GetAsync, so cancelling the request aborts
        // the HTTP call. Escaping turns "50% off" into 50%25%20off, and a null phrase is sent as
        // an empty value.
        var apiResponse = await httpClient.ApiResponseAsync<RetrieveProductsBySearchingPhraseQueryResponse>(
            client => client.GetAsync(
                $"/api/Products/BySearchingPhrase?searchingPhrase={Uri.EscapeDataString(request.SearchingPhrase ?? string.Empty)}",
                cancellationToken));

        if (apiResponse.IsSuccess) return Result<RetrieveProductsBySearchingPhraseQueryResponse>.Success(apiResponse.Result);

        // The API's messages, joined by newlines, and its error code together form the failure
        // Result.
        return Result<RetrieveProductsBySearchingPhraseQueryResponse>.Fail(
            string.Join(Environment.NewLine, apiResponse.FailedResponse.Messages), apiResponse.FailedResponse.ErrorCode);
    }
}
