/*
 * Sends a cash deposit command to the backend payments API as JSON and reports the outcome as a
 * non-generic result. A success status gives a fixed confirmation message. Otherwise the raw
 * response body becomes the failure message and the HTTP status code is kept as the numeric code.
 * The withdrawal handler follows the same steps on a different path.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Net.Http.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Receipts
{
    public class IssueDepositCommandHandler : IRequestHandler<PublishDepositCommand, IResult>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILogger<IssueDepositCommandHandler> logger;

        public IssueDepositCommandHandler(IHttpClientFactory httpClientFactory, ILogger<IssueDepositCommandHandler> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.logger = logger;
        }
        public async Task<IResult> Handle(PublishDepositCommand request, CancellationToken cancellationToken)
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // The whole command object is serialized as the request body, so its public properties
            // define the payload.
            var result = await httpClient.PostAsJsonAsync("/api/Payments/Deposit", request, cancellationToken);
            if (result.IsSuccessStatusCode)
                return await Result.SuccessAsync("Pomyślnie wystawiono wpłatę.");

            // The body is read without parsing, so whatever text the server sent becomes the
            // message.
            return await Result.FailAsync(await result.Content.ReadAsStringAsync(), (int)result.StatusCode);
        }
    }
}
