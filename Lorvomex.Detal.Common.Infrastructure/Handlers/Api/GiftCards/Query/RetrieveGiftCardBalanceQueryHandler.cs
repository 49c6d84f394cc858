/*
 * Fetches a gift card's balance from the server with one GET and maps the API outcome into the
 * shared Result wrapper for MediatR callers. Each call gets a fresh client from the factory, so
 * the handler keeps no state between requests.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.GiftCards.Query;

public class RetrieveGiftCardBalanceQueryHandler : IRequestHandler<RetrieveGiftCardBalanceQuery, IResult<RetrieveGiftCardBalanceQuery.Response>>
{
    private readonly System.Net.Http.IHttpClientFactory httpClientFactory;

    public RetrieveGiftCardBalanceQueryHandler(System.Net.Http.IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<IResult<RetrieveGiftCardBalanceQuery.Response>> Handle(RetrieveGiftCardBalanceQuery request, CancellationToken cancellationToken)
    {
        using System.Net.Http.HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        // Exceptions thrown while sending are not caught here and reach the caller.
        ApiResult<RetrieveGiftCardBalanceQuery.Response> response = await httpClient.ApiResponseAsync<RetrieveGiftCardBalanceQuery.Response>(x => x.GetAsync("/api/GiftCards/Balance/" + request.CardNumber));

        if (response.IsSuccess)
        {
            return Result<RetrieveGiftCardBalanceQuery.Response>.Success(response.Result);
        }
        else
        {
            // All server messages become one text, one per line; for example, messages "A" and "B"
            // give "A", a newline, then "B". The server's error code is passed through unchanged.
            return Result<RetrieveGiftCardBalanceQuery.Response>.Fail(
                string.Join(Environment.NewLine, response.FailedResponse.Messages),
                response.FailedResponse.ErrorCode);
        }
    }
}
