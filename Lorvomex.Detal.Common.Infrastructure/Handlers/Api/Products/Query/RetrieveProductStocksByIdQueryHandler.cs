/*
 * Retrieves stock levels for one product by id from the backend API and returns them wrapped in a
 * generic result. The request runs through the shared ApiResponseAsync extension. Its success flag
 * selects between wrapping the parsed payload and building a failure from the reply's messages and
 * error code.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query
{
    public class RetrieveProductStocksByIdQueryHandler : IRequestHandler<RetrieveProductStocksByIdQuery, IResult<RetrieveProductStocksByIdQueryResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;

        public RetrieveProductStocksByIdQueryHandler(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }
        public async Task<IResult<RetrieveProductStocksByIdQueryResponse>> Handle(RetrieveProductStocksByIdQuery request, CancellationToken cancellationToken)
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // Uses the same stocks route as the multi-product handler, but with the id as a path
            // segment instead of query parameters.
            var response = await httpClient.ApiResponseAsync<RetrieveProductStocksByIdQueryResponse>(x => x.GetAsync($"/api/Stocks/Product/{request.Id}"));
            if (response.IsSuccess)
                return Result<RetrieveProductStocksByIdQueryResponse>.Success(response.Result!);

            // Failure messages are joined one per line, and the error code is passed through as
            // received.
            return Result<RetrieveProductStocksByIdQueryResponse>.Fail(string.Join(Environment.NewLine, response.FailedResponse!.Messages), response.FailedResponse!.ErrorCode);
        }
    }
}
