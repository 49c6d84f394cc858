/*
 * Answers the sale-catalogs query by fetching the catalogs from the server's HTTP API and wrapping
 * the outcome in a Result. Handle creates the "LorvomexDetal" named client, sends one GET through
 * the ApiResponseAsync extension, and turns its success or failure into a Result. Any exception
 * raised along the way is logged and returned as a failed Result, so callers get a value rather
 * than a thrown exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Common.Query
{
    public class RetrieveAllSaleCatalogsQueryHandler : IRequestHandler<RetrieveAllSaleCatalogsQuery, IResult<RetrieveAllSaleCatalogsQueryResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILogger<RetrieveAllSaleCatalogsQueryHandler> logger;

        public RetrieveAllSaleCatalogsQueryHandler(IHttpClientFactory httpClientFactory, ILogger<RetrieveAllSaleCatalogsQueryHandler> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.logger = logger;
        }

        public async Task<IResult<RetrieveAllSaleCatalogsQueryResponse>> Handle(RetrieveAllSaleCatalogsQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // The relative path below is resolved against the BaseAddress set where this named
                // client is registered. Disposing the client at the end of Handle leaves the
                // pooled handlers to the factory.
                using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

                var result = await httpClient.ApiResponseAsync<RetrieveAllSaleCatalogsQueryResponse>(x => x.GetAsync("api/Sales/Catalogs"));

                // On failure each API message goes on its own line, so messages "A" and "B" become
                // "A", a newline, then "B". The API's error code is carried over with them.
                if (result.IsSuccess)
                    return Result<RetrieveAllSaleCatalogsQueryResponse>.Success(result.Result!);
                else
                    return Result<RetrieveAllSaleCatalogsQueryResponse>.Fail(string.Join(Environment.NewLine, result.FailedResponse.Messages), result.FailedResponse.ErrorCode);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveAllSaleCatalogsQuery");
                // The caller gets only the exception message and no error code; the full
                // exception, with its stack trace, goes only to the log.
                return Result<RetrieveAllSaleCatalogsQueryResponse>.Fail(ex.Message);
            }
        }
    }
}
