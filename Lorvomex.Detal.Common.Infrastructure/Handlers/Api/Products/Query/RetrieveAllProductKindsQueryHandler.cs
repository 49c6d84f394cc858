/*
 * Answers a product-kinds query by sending a GET to the remote API's product-kinds endpoint and
 * turning the outcome into the application's Result wrapper. MediatR resolves the handler and
 * calls Handle, and the injected factory supplies a fresh named client on each call.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveAllProductKindsQueryHandler : IRequestHandler<RetrieveAllProductKindsQuery,
    IResult<RetrieveAllProductKindsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    public RetrieveAllProductKindsQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveAllProductKindsQueryResponse>> Handle(RetrieveAllProductKindsQuery request,
        CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

        // The relative path only resolves if the named client has a base address.
        var apiResponse = await httpClient.ApiResponseAsync<RetrieveAllProductKindsQueryResponse>(client =>
            client.GetAsync("/api/ProductKinds"));

        if (apiResponse.IsSuccess) return Result<RetrieveAllProductKindsQueryResponse>.Success(apiResponse.Result);

        // Failure messages are joined one per line, so ["A","B"] becomes "A", a newline, then "B";
        // the API's error code passes through unchanged.
        return Result<RetrieveAllProductKindsQueryResponse>.Fail(
            string.Join(Environment.NewLine, apiResponse.FailedResponse.Messages), apiResponse.FailedResponse.ErrorCode);
    }
}
