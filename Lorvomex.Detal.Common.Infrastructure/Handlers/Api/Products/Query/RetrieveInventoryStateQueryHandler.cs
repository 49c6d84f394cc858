/*
 * Reads the inventory state of one product by placing its id in the path of a GET and mapping the
 * API reply into a Result. Although it sits among the product queries, it targets the
 * InventoryState endpoint rather than the Products one.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveInventoryStateQueryHandler : IRequestHandler<RetrieveProductInventoryStateQuery,
    IResult<RetrieveProductInventoryStateQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveInventoryStateQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveProductInventoryStateQueryResponse>> Handle(
        RetrieveProductInventoryStateQuery request, CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

        // A product id of 42 produces /api/InventoryState/ByProduct/42; the id is formatted with
        // its default ToString.
        var apiResponse = await httpClient
            .ApiResponseAsync<RetrieveProductInventoryStateQueryResponse>(client =>
                client.GetAsync($"/api/InventoryState/ByProduct/{request.ProductId}"));

        if (apiResponse.IsSuccess) return Result<RetrieveProductInventoryStateQueryResponse>.Success(apiResponse.Result);

        // The failure text is the API's messages joined by newlines, paired with its error code.
        return Result<RetrieveProductInventoryStateQueryResponse>.Fail(
            string.Join(Environment.NewLine, apiResponse.FailedResponse.Messages), apiResponse.FailedResponse.ErrorCode);
    }
}
