/*
 * Serves the sale-markers query by calling the HTTP API once and adapting its reply to the Result
 * wrapper. Handle builds the named client, sends a GET through the ApiResponseAsync extension, and
 * checks the success flag: on success it passes the payload on, otherwise it joins the failure
 * messages and keeps the error code. Any exception thrown inside the try is logged and reported as
 * a failed Result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query
{
    public class RetrieveAllSaleMarkersQueryHandler : IRequestHandler<RetrieveAllSaleMarkersQuery, IResult<RetrieveAllSaleMarkersQueryResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILogger<RetrieveAllSaleMarkersQueryHandler> logger;

        public RetrieveAllSaleMarkersQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveAllSaleMarkersQueryHandler> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.logger = logger;
        }

        public async Task<IResult<RetrieveAllSaleMarkersQueryResponse>> Handle(RetrieveAllSaleMarkersQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // The client is disposed when Handle returns, whichever branch returns.
                using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

                var result = await httpClient.ApiResponseAsync<RetrieveAllSaleMarkersQueryResponse>(x => x.GetAsync("api/Sales/Markers"));

                if (result.IsSuccess)
                    return Result<RetrieveAllSaleMarkersQueryResponse>.Success(result.Result!);
                else
                    return Result<RetrieveAllSaleMarkersQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
            }
            catch (Exception ex)
            {
                // The log entry keeps the whole exception, while the caller sees only its message.
                logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveAllSaleMarkersQuery");
                return Result<RetrieveAllSaleMarkersQueryResponse>.Fail(ex.Message);
            }
        }
    }
}
