/*
 * Posts a cash withdrawal command as JSON to the backend payments API and maps the HTTP outcome to
 * a non-generic result. Any success status returns a fixed confirmation message. Any other status
 * returns a failure with the unparsed response body as its message and the status code as an
 * integer, mirroring the deposit handler.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Net.Http.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Receipts
{
    public class IssueWithdrawalCommandHandler : IRequestHandler<PublishWithdrawalCommand, IResult>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILogger<IssueWithdrawalCommandHandler> logger;

        public IssueWithdrawalCommandHandler(IHttpClientFactory httpClientFactory, ILogger<IssueWithdrawalCommandHandler> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.logger = logger;
        }
        public async Task<IResult> Handle(PublishWithdrawalCommand request, CancellationToken cancellationToken)
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // The command is serialized whole as the request body, and the cancellation token is
            // passed so the post can be aborted.
            var result = await httpClient.PostAsJsonAsync("/api/Payments/Withdrawal", request, cancellationToken);
            if (result.IsSuccessStatusCode)
                return await Result.SuccessAsync("Pomyślnie wystawiono wypłatę.");

            // The body is read as plain text, so the message may be an error document or empty,
            // depending on what the server returned.
            return await Result.FailAsync(await result.Content.ReadAsStringAsync(), (int)result.StatusCode);
        }
        
    }
}
