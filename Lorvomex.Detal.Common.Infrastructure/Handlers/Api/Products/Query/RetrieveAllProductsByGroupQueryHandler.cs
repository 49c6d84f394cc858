/*
 * Loads the products of one group by putting the group id into the path of a GET against the
 * remote API. It then wraps the reply as a success or failure Result for the MediatR caller.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveAllProductsByGroupQueryHandler : IRequestHandler<RetrieveProductsByGroupQuery,
    IResult<RetrieveProductsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveAllProductsByGroupQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveProductsQueryResponse>> Handle(RetrieveProductsByGroupQuery request,
        CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        // The id is inserted in its default string form, so a group id of 7 requests
        // /api/Products/ByGroup/7.
        var apiResponse = await httpClient.ApiResponseAsync<RetrieveProductsQueryResponse>(
            client => client.GetAsync($"/api/Products/ByGroup/{request.GroupId}"));

        if (apiResponse.IsSuccess) return Result<RetrieveProductsQueryResponse>.Success(apiResponse.Result);

        // On failure, each message is joined with the platform newline into one error text, which
        // is returned together with the API's error code.
        return Result<RetrieveProductsQueryResponse>.Fail(
            string.Join(Environment.NewLine, apiResponse.FailedResponse.Messages), apiResponse.FailedResponse.ErrorCode);
    }
}
