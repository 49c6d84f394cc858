/*
 * Retrieves all product groups from the backend API for a MediatR query. The handler holds only
 * the client factory; each call builds its own named client, sends one GET, and converts the
 * ApiResult into a success Result with the response or a failure Result with newline-joined
 * messages and the server error code.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

/// <summary>
/// Handler dla zapytania RetrieveAllProductGroupsQuery z odwoływaniem się do API.
/// </summary>
public class RetrieveAllProductGroupsQueryHandler : IRequestHandler<RetrieveAllProductGroupsQuery, IResult<RetrieveAllProductGroupsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    /// <summary>
    /// Konstruktor klasy RetrieveAllProductGroupsQueryHandler.
    /// </summary>
    /// <param name="httpClientFactory">Fabryka klienta HTTP użyta do wysyłania zapytań i obsługi odpowiedzi z serwera.</param>
    public RetrieveAllProductGroupsQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    /// <inheritdoc/>
    public async Task<IResult<RetrieveAllProductGroupsQueryResponse>> Handle(
        RetrieveAllProductGroupsQuery request,
        CancellationToken cancellationToken)
    {
        // The path below is relative, so this named client must carry a base address; otherwise
        // HttpClient.GetAsync throws for a relative URI.
        HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
        try
        {
            ApiResult<RetrieveAllProductGroupsQueryResponse> apiResult = await httpClient.ApiResponseAsync<RetrieveAllProductGroupsQueryResponse>(x =>
                x.GetAsync("/api/ProductGroups"));

            return apiResult.IsSuccess
                ? Result<RetrieveAllProductGroupsQueryResponse>.Success(apiResult.Result!)
                : Result<RetrieveAllProductGroupsQueryResponse>.Fail(
                    string.Join(Environment.NewLine, apiResult.FailedResponse!.Messages!),
                    apiResult.FailedResponse!.ErrorCode);
        }
        finally
        {
            // Disposal happens here both on the success path and when the request throws, because
            // exceptions are not caught in this handler.
            httpClient?.Dispose();
        }
    }
}
