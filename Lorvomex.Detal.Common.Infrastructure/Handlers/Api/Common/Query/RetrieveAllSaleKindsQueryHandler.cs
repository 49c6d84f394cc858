/*
 * Fetches the sale kinds from the server's HTTP API for the in-process query and returns them as a
 * Result. The named client sends a single GET through ApiResponseAsync, whose success flag decides
 * whether the payload or the joined failure messages are returned. Exceptions do not escape: they
 * are logged and turned into a failed Result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query
{
    public class RetrieveAllSaleKindsQueryHandler : IRequestHandler<RetrieveAllSaleKindsQuery, IResult<RetrieveAllSaleKindsQueryResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILogger<RetrieveAllSaleKindsQueryHandler> logger;

        public RetrieveAllSaleKindsQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveAllSaleKindsQueryHandler> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.logger = logger;
        }

        public async Task<IResult<RetrieveAllSaleKindsQueryResponse>> Handle(RetrieveAllSaleKindsQuery request, CancellationToken cancellationToken)
        {
            try
            {
                using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

                // The lambda receives the client and issues the GET. How the body is read and how
                // IsSuccess is set is decided inside the extension.
                var result = await httpClient.ApiResponseAsync<RetrieveAllSaleKindsQueryResponse>(x => x.GetAsync("api/Sales/Kinds"));

                // The ! only silences the nullable warning, and no null check happens here, so
                // whatever Result holds on success is passed to Success as it is.
                if (result.IsSuccess)
                    return Result<RetrieveAllSaleKindsQueryResponse>.Success(result.Result!);
                else
                    return Result<RetrieveAllSaleKindsQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveAllSaleKindsQuery");
                // Unlike the API-failure branch, this failure carries no error code, only the text
                // of the exception.
                return Result<RetrieveAllSaleKindsQueryResponse>.Fail(ex.Message);
            }
        }
    }
}
