/*
 * Fetches one attachment of one product, with both identified by id in the request path. The API
 * reply is turned into a success or failure Result for MediatR.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveProductAttachmentsByIdQueryHandler : IRequestHandler<RetrieveProductAttachmentsByIdQuery,
    IResult<RetrieveProductAttachmentsByIdQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveProductAttachmentsByIdQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveProductAttachmentsByIdQueryResponse>> Handle(
        RetrieveProductAttachmentsByIdQuery request, CancellationToken cancellationToken)
    {
        // The named client must supply a base address for the relative path below to resolve.
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

        // Both ids form the path: product 5 and attachment 3 give /api/Products/5/Attachments/3.
        var apiResponse = await httpClient
            .ApiResponseAsync<RetrieveProductAttachmentsByIdQueryResponse>(client =>
                client.GetAsync(
                    $"/api/Products/{request.ProductId}/Attachments/{request.AttachmentId}"));

        // A success returns the deserialized response as it is; a failure joins the API's messages
        // with newlines and keeps the error code.
        if (apiResponse.IsSuccess) return Result<RetrieveProductAttachmentsByIdQueryResponse>.Success(apiResponse.Result);

        return Result<RetrieveProductAttachmentsByIdQueryResponse>.Fail(
            string.Join(Environment.NewLine, apiResponse.FailedResponse.Messages), apiResponse.FailedResponse.ErrorCode);
    }
}
