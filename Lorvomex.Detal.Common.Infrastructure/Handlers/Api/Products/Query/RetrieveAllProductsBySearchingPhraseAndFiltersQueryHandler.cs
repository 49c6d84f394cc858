/*
 * Searches products by a phrase with optional price bounds, sorting and an out-of-stock flag,
 * sending them as query parameters of one GET and turning the reply into a Result. Compared with
 * the group-based filter handler, the phrase comes first and the prices are read from MinPrice and
 * MaxPrice, while the parameter names sent stay the same.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveProductsBySearchingPhraseAndFiltersQueryHandler : IRequestHandler<
    RetrieveProductsBySearchingPhraseAndFiltersQuery, IResult<RetrieveProductsBySearchingPhraseAndFiltersQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveProductsBySearchingPhraseAndFiltersQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveProductsBySearchingPhraseAndFiltersQueryResponse>> Handle(
        RetrieveProductsBySearchingPhraseAndFiltersQuery request, CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

        // A null phrase becomes an empty string before escaping, so searchingPhrase= is sent
        // instead of an exception being thrown. "a&b" is escaped to a%26b, so it cannot start a
        // new parameter. Prices use the invariant culture, giving 9.99 rather than 9,99.
        var apiResponse = await httpClient
            .ApiResponseAsync<RetrieveProductsBySearchingPhraseAndFiltersQueryResponse>(client =>
                client.GetAsync(
                    $"/api/Products/BySearchingPhraseAndFilters?searchingPhrase={Uri.EscapeDataString(request.SearchingPhrase ?? string.Empty)}&minPriceFilter={request.MinPrice?.ToString(System.Globalization.CultureInfo.InvariantCulture)}&maxPriceFilter={request.MaxPrice?.ToString(System.Globalization.CultureInfo.InvariantCulture)}&sorting={request.Sorting}&outOfStockProduct={request.OutOfStockProduct}",
                    cancellationToken));

        if (apiResponse.IsSuccess) return Result<RetrieveProductsBySearchingPhraseAndFiltersQueryResponse>.Success(apiResponse.Result);

        return Result<RetrieveProductsBySearchingPhraseAndFiltersQueryResponse>.Fail(
            string.Join(Environment.NewLine, apiResponse.FailedResponse.Messages), apiResponse.FailedResponse.ErrorCode);
    }
}
