/*
 * Fetches the cash balance for one day from the backend API and wraps the typed payload in a
 * generic result. The date goes into the route path and the shared ApiResponseAsync extension
 * parses the reply. Depending on its success flag, either the parsed result or the failure
 * messages and error code are passed on.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Payments.Queries;
using Lorvomex.Detal.Server.Application.Features.Payments.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Payments.Query
{
    public class RetrieveCashBalanceByDateQueryHandler : IRequestHandler<RetrieveCashBalanceByDateQuery,IResult<RetrieveCashBalanceByDateQueryResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;

        public RetrieveCashBalanceByDateQueryHandler(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }
        

        public async Task<IResult<RetrieveCashBalanceByDateQueryResponse>> Handle(RetrieveCashBalanceByDateQuery request, CancellationToken cancellationToken)
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // The date is formatted as four-digit year, month and day joined by hyphens, so only
            // those parts reach the server.
            var response =
                await httpClient.ApiResponseAsync<RetrieveCashBalanceByDateQueryResponse>(x =>
                    x.GetAsync($"/api/Payments/CashBalance/{request.Date:yyyy-MM-dd}"));

            if (response.IsSuccess)
                return Result<RetrieveCashBalanceByDateQueryResponse>.Success(response.Result);


            // Multiple failure messages are joined one per line with the platform newline, and an
            // empty message list gives an empty string.
            return Result<RetrieveCashBalanceByDateQueryResponse>.Fail(
                string.Join(Environment.NewLine, response.FailedResponse.Messages),
                response.FailedResponse!.ErrorCode);

        }
    }
}
