/*
 * Fetches the products of one group, narrowed by price bounds, a search phrase, a sort choice and
 * an out-of-stock flag. All of these go into the query string of a single GET, and the reply is
 * mapped onto a Result. Handle is the only entry point and is invoked through MediatR.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveAllProductsByGroupAndFiltersQueryHandler : IRequestHandler<
    RetrieveProductsByGroupAndFiltersQuery, IResult<RetrieveProductsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveAllProductsByGroupAndFiltersQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveProductsQueryResponse>> Handle(RetrieveProductsByGroupAndFiltersQuery request,
        CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

        // Prices are formatted with the invariant culture, so 12.5 is sent as 12.5 even under a
        // culture that uses a decimal comma, and a null bound leaves the parameter empty, as in
        // minPriceFilter=&. The phrase is escaped, so "red shoes" becomes red%20shoes. A null
        // phrase is replaced by an empty string because EscapeDataString rejects null.
        var apiResponse = await httpClient.ApiResponseAsync<RetrieveProductsQueryResponse>(
            client =>
                client.GetAsync(
                    $"/api/Products/ByGroupAndFilters?group={request.GroupId}&minPriceFilter={request.MinPriceFilter?.ToString(System.Globalization.CultureInfo.InvariantCulture)}&maxPriceFilter={request.MaxPriceFilter?.ToString(System.Globalization.CultureInfo.InvariantCulture)}&searchingPhrase={Uri.EscapeDataString(request.SearchingPhrase ?? string.Empty)}&sorting={request.Sorting}&outOfStockProduct={request.OutOfStockProduct}",
                    cancellationToken
                )
        );

        if (apiResponse.IsSuccess) return Result<RetrieveProductsQueryResponse>.Success(apiResponse.Result);

        return Result<RetrieveProductsQueryResponse>.Fail(
            string.Join(Environment.NewLine, apiResponse.FailedResponse.Messages), apiResponse.FailedResponse.ErrorCode);
    }
}
