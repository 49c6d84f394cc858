/*
 * Fetches stock levels for a set of products from the backend API and returns them as a generic
 * result. The product ids become a repeated query-string parameter, and the shared
 * ApiResponseAsync extension sends the GET and parses the reply. Its success flag picks between
 * passing the payload on and joining the failure messages with the error code.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Linq;
using System.Net.Http;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query
{
    class RetrieveProductStocksByIdAndWarehouseQueryHandler : IRequestHandler<RetrieveProductStocksByIdAndWarehouseQuery, IResult<RetrieveProductStocksByIdAndWarehouseQueryResponse>>
    {
        private IHttpClientFactory _httpClientFactory;
        public RetrieveProductStocksByIdAndWarehouseQueryHandler(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }
        public async Task<IResult<RetrieveProductStocksByIdAndWarehouseQueryResponse>> Handle(RetrieveProductStocksByIdAndWarehouseQuery request, CancellationToken cancellationToken)
        {
            using var httpClient = _httpClientFactory.CreateClient("LorvomexDetal");
            // Each id becomes its own ids parameter, so ids 3 and 7 give ids=3&ids=7. An empty
            // list gives an empty string, and the request path then ends in a bare question mark.
            var queryString = string.Join("&", request.ProductIds.Select(id => $"ids={id}"));
            var response = await httpClient.ApiResponseAsync<RetrieveProductStocksByIdAndWarehouseQueryResponse>(x => x.GetAsync($"/api/Stocks/Product?{queryString}"));
            if (response.IsSuccess)
                return Result<RetrieveProductStocksByIdAndWarehouseQueryResponse>.Success(response.Result!);

            // Failure messages are joined one per line and returned with the server's error code.
            return Result<RetrieveProductStocksByIdAndWarehouseQueryResponse>.Fail(string.Join(Environment.NewLine, response.FailedResponse!.Messages), response.FailedResponse!.ErrorCode);
        }
    }
}
