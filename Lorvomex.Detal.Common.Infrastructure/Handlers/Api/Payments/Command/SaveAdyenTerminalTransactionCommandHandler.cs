/*
 * Forwards a save-terminal-transaction command to the backend API by posting it as JSON, then
 * turns the HTTP status into a non-generic result. A success status gives a fixed confirmation
 * message. Any other status gives a failure carrying the raw response body and the numeric status
 * code.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Net.Http.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Payments.Command
{
    class SaveAdyenTerminalTransactionCommandHandler : IRequestHandler<SaveAdyenTerminalTransactionCommand, IResult>
    {
        private readonly IHttpClientFactory httpClientFactory;

        public SaveAdyenTerminalTransactionCommandHandler(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }
        public async Task<IResult> Handle(SaveAdyenTerminalTransactionCommand request, CancellationToken cancellationToken)
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            var result = await httpClient.PostAsJsonAsync("/api/Adyen", request, cancellationToken);
            if (result.IsSuccessStatusCode)
                return await Result.SuccessAsync("Zapisano ServiceId");

            // The failure message is the unparsed body text, whatever form the server sent it in.
            return await Result.FailAsync(await result.Content.ReadAsStringAsync(),(int)result.StatusCode); ;
        }
    }
}
