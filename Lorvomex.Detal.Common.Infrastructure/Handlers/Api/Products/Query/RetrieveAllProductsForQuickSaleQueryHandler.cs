/*
 * Retrieves the products offered for quick sale with a parameterless GET and maps the reply to a
 * Result. The request object carries no data that is read here.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveAllProductsForQuickSaleQueryHandler : IRequestHandler<RetrieveProductsForQucikSaleQuery,
    IResult<RetrieveProductsForQucikSaleQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveAllProductsForQuickSaleQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveProductsForQucikSaleQueryResponse>> Handle(
        RetrieveProductsForQucikSaleQuery request, CancellationToken cancellationToken)
    {
        // A new client is taken from the factory on each call and disposed when Handle returns;
        // the factory pools the underlying handlers.
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

        var apiResponse = await httpClient
            .ApiResponseAsync<RetrieveProductsForQucikSaleQueryResponse>(client =>
                client.GetAsync("/api/Products/QuickSale"));

        if (apiResponse.IsSuccess) return Result<RetrieveProductsForQucikSaleQueryResponse>.Success(apiResponse.Result);

        // The messages from the failed response are joined by newlines into one string.
        return Result<RetrieveProductsForQucikSaleQueryResponse>.Fail(
            string.Join(Environment.NewLine, apiResponse.FailedResponse.Messages), apiResponse.FailedResponse.ErrorCode);
    }
}
