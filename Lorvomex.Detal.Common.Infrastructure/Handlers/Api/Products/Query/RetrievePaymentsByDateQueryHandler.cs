/*
 * Retrieves payments for a single day from the backend API for a MediatR query. The date from the
 * request becomes part of the URL path. The ApiResult returned by the shared extension is mapped
 * to a success Result with the response, or to a failure Result built from the joined messages and
 * error code. The client is disposed afterwards even if the call throws.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Payments.Queries;
using Lorvomex.Detal.Server.Application.Features.Payments.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

/// <summary>
/// Handler dla zapytania RetrievePaymentsByDateQuery z odwoływaniem się do API.
/// </summary>
public class RetrievePaymentsByDateQueryHandler : IRequestHandler<RetrievePaymentsByDateQuery, IResult<RetrievePaymentsByDateQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;

    /// <summary>
    /// Konstruktor klasy RetrievePaymentsByDateQueryHandler.
    /// </summary>
    /// <param name="httpClientFactory">Fabryka klienta HTTP użyta do wysyłania zapytań i obsługi odpowiedzi z serwera.</param>
    public RetrievePaymentsByDateQueryHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    /// <inheritdoc/>
    public async Task<IResult<RetrievePaymentsByDateQueryResponse>> Handle(
        RetrievePaymentsByDateQuery request,
        CancellationToken cancellationToken)
    {
        HttpClient httpClient = this.httpClientFactory.CreateClient("LorvomexDetal");
        try
        {
            // The custom format gives a four-digit year and a two-digit month and day joined by
            // hyphens, so any time-of-day part of Date is dropped from the path.
            ApiResult<RetrievePaymentsByDateQueryResponse> apiResult = await httpClient.ApiResponseAsync<RetrievePaymentsByDateQueryResponse>(x =>
                x.GetAsync($"/api/Payments/{request.Date:yyyy-MM-dd}"));

            return apiResult.IsSuccess
                ? Result<RetrievePaymentsByDateQueryResponse>.Success(apiResult.Result!)
                : Result<RetrievePaymentsByDateQueryResponse>.Fail(
                    string.Join(Environment.NewLine, apiResult.FailedResponse!.Messages!),
                    apiResult.FailedResponse!.ErrorCode);
        }
        finally
        {
            httpClient?.Dispose();
        }
    }
}
