/*
 * Fetches one product together with its attachments from the backend API and returns the parsed
 * response through the mediator. The shared ApiResponseAsync extension issues the GET and parses
 * the reply. On success the payload is wrapped as a successful result; otherwise the failure
 * messages are joined by newline and sent back with the error code.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query
{
    public class RetrieveAllProductWithAttachmentsQueryHandler : IRequestHandler<RetrieveProductWithAttachmentByIdQuery, IResult<RetrieveProductWithAttachmentsQueryResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;

        public RetrieveAllProductWithAttachmentsQueryHandler(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }
        public async Task<IResult<RetrieveProductWithAttachmentsQueryResponse>> Handle(RetrieveProductWithAttachmentByIdQuery request, CancellationToken cancellationToken)
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // The WithAttachments segment after the product path lets the server tell this apart
            // from the plain product lookup by route alone.
            var response = await httpClient.ApiResponseAsync<RetrieveProductWithAttachmentsQueryResponse>(x => x.GetAsync($"/api/Products/{request.Id}/WithAttachments"));

            if (response.IsSuccess)
                return Result<RetrieveProductWithAttachmentsQueryResponse>.Success(response.Result!);

            return Result<RetrieveProductWithAttachmentsQueryResponse>.Fail(string.Join(Environment.NewLine, response.FailedResponse!.Messages), response.FailedResponse!.ErrorCode);
        }
    }
}
