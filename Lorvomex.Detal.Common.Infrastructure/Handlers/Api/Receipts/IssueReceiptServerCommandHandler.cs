/*
 * Submits a receipt to the backend server and returns the server's typed response. The command is
 * posted as JSON through the shared ApiResponseAsync extension, whose reply supplies a success
 * flag, the parsed result, a failure value and a status code. Any exception thrown while creating
 * the client, sending or parsing is logged. It is then turned into a failure result with no
 * message, so the exception does not reach callers.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Net.Http.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Receipts
{
    public class IssueReceiptServerCommandHandler : IRequestHandler<IssueReceiptCommand, IResult<IssueReceiptCommandResponse>>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILogger<IssueReceiptServerCommandHandler> logger;

        public IssueReceiptServerCommandHandler(IHttpClientFactory httpClientFactory, ILogger<IssueReceiptServerCommandHandler> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.logger = logger;
        }

        public async Task<IResult<IssueReceiptCommandResponse>> Handle(IssueReceiptCommand request, CancellationToken cancellationToken)
        {
            // Client creation sits inside the try block together with the call, so errors from
            // either step end up in the same logged failure.
            try
            {
                using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
                var response = await httpClient.ApiResponseAsync<IssueReceiptCommandResponse>(x => x.PostAsJsonAsync("/api/Receipts", request, cancellationToken));

                if (response.IsSuccess)
                    return await Result<IssueReceiptCommandResponse>.SuccessAsync(response.Result);

                // Unlike the query handlers, this failure reuses the reply's own failure value and
                // casts its status code to an int.
                return await Result<IssueReceiptCommandResponse>.FailAsync(response.FailureResult, (int)response.StatusCode);
            }
            catch (Exception ex)
            {
                // The exception object goes to the logger so its details are kept, even though the
                // returned failure carries none of them.
                logger.LogError(ex, $"Wystąpił błąd podczas wysyłania paragonu do serwera");
                return await Result<IssueReceiptCommandResponse>.FailAsync();
            }
        }
    }
}
