/*
 * Sends an invoice's fiscalization status change to the server as a PATCH, with the whole command
 * as the JSON body, and reduces the outcome to a bare success or failure. The whole body sits in a
 * try block, so errors from creating the client or sending are logged and returned as a failure
 * rather than thrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Net.Http.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Invoices;

public class FiscalizeInvoiceServerCommandHandler : IRequestHandler<FiscalizeInvoiceCommand, IResult>
{
    private readonly System.Net.Http.IHttpClientFactory httpClientFactory;
    private readonly ILogger<FiscalizeInvoiceServerCommandHandler> logger;

    public FiscalizeInvoiceServerCommandHandler(System.Net.Http.IHttpClientFactory httpClientFactory, ILogger<FiscalizeInvoiceServerCommandHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult> Handle(FiscalizeInvoiceCommand request, CancellationToken cancellationToken)
    {
        try
        {
            using System.Net.Http.HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            // The invoice id goes into the route and, as part of the command, into the body. A
            // cancelled token makes the send throw, which ends in the catch block below.
            ApiResult response = await httpClient.ApiResponseAsync(
                x => x.PatchAsJsonAsync($"/api/Invoices/{request.Id}/Fiscalize", request, cancellationToken));

            if (response.IsSuccess)
            {
                return Result.Success();
            }
            else
            {
                // The server's failure details are dropped, so the caller only learns that the
                // change did not go through.
                return Result.Fail();
            }
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Wystąpił błąd podczas wysyłania zmiany statusu fiskalizacji faktury do serwera");
            return Result.Fail();
        }
    }
}
