/*
 * Retrieves a product group by id through the backend route for its medium-quality photo and
 * returns it wrapped in a generic result. Control passes to the shared ApiResponseAsync extension.
 * Its success flag decides between wrapping the parsed payload and building a failure.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query
{
    public class RetrieveProductGroupByIdWithMediumQualityPhotoQueryHandler : IRequestHandler<RetrieveProductGroupByIdWithMediumQualityPhotoQuery, IResult<RetrieveProductGroupByIdQueryResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;

        public RetrieveProductGroupByIdWithMediumQualityPhotoQueryHandler(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }
        public async Task<IResult<RetrieveProductGroupByIdQueryResponse>> Handle(RetrieveProductGroupByIdWithMediumQualityPhotoQuery request, CancellationToken cancellationToken)
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // Uses the same response type as the low-quality variant, so callers can handle both
            // the same way; only the path segment differs.
            var response = await httpClient.ApiResponseAsync<RetrieveProductGroupByIdQueryResponse>(x => x.GetAsync($"/api/ProductGroups/MediumQualityPhoto/{request.Id}"));

            if (response.IsSuccess)
                return Result<RetrieveProductGroupByIdQueryResponse>.Success(response.Result!);

            // Failure messages are joined by newline, and the server's error code is carried into
            // the result unchanged.
            return Result<RetrieveProductGroupByIdQueryResponse>.Fail(string.Join(Environment.NewLine, response.FailedResponse!.Messages), response.FailedResponse!.ErrorCode);
        }
    }
}
