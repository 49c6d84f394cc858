/*
 * Retrieves product groups from the NoPhoto endpoint of the backend API for a MediatR query. It
 * follows the same shape as the other product handlers here: create a named client, await one GET
 * through the shared ApiResponseAsync extension, map the ApiResult to Result, and dispose the
 * client in a finally block.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

/// <summary>
/// Handler dla zapytania RetrieveAllProductGroupsWithoutPhotoQuery z odwoływaniem się do API.
/// </summary>
public class RetrieveAllProductGroupsWithoutPhotoQueryHandler : IRequestHandler<RetrieveAllProductGroupsWithoutPhotoQuery, IResult<RetrieveAllProductGroupsWithoutPhotoQueryResponse>>
{
    /// <summary>
    /// Kept from construction and used only to create one client per Handle call.
    /// </summary>
    private readonly IHttpClientFactory httpClientFactory;

    /// <summary>
    /// Konstruktor klasy RetrieveAllProductGroupsWithoutPhotoQueryHandler.
    /// </summary>
    /// <param name="httpClientFactory">Fabryka klienta HTTP użyta do wysyłania zapytań i obsługi odpowiedzi z serwera.</param>
    public RetrieveAllProductGroupsWithoutPhotoQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    /// <inheritdoc/>
    public async Task<IResult<RetrieveAllProductGroupsWithoutPhotoQueryResponse>> Handle(
        RetrieveAllProductGroupsWithoutPhotoQuery request,
        CancellationToken cancellationToken)
    {
        HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
        try
        {
            ApiResult<RetrieveAllProductGroupsWithoutPhotoQueryResponse> apiResult = await httpClient.ApiResponseAsync<RetrieveAllProductGroupsWithoutPhotoQueryResponse>(x =>
                x.GetAsync("/api/ProductGroups/NoPhoto"));

            // The failure branch requires FailedResponse and its Messages to be present; the
            // messages are joined with Environment.NewLine and the error code is passed through
            // unchanged.
            return apiResult.IsSuccess
                ? Result<RetrieveAllProductGroupsWithoutPhotoQueryResponse>.Success(apiResult.Result!)
                : Result<RetrieveAllProductGroupsWithoutPhotoQueryResponse>.Fail(
                    string.Join(Environment.NewLine, apiResult.FailedResponse!.Messages!),
                    apiResult.FailedResponse!.ErrorCode);
        }
        finally
        {
            httpClient?.Dispose();
        }
    }
}
