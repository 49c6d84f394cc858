/*
 * Submits a new invoice to the server as a JSON POST and wraps the server's issue response in the
 * shared Result type. On a non-success reply, the failure result and HTTP status code are handed
 * back. On any exception, the error is logged and an empty failure is returned, so callers receive
 * a Result instead of an exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Net.Http.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Invoices;

public class IssueInvoiceServerCommandHandler : IRequestHandler<IssueInvoiceCommand, IResult<IssueInvoiceCommandResponse>>
{
    private readonly System.Net.Http.IHttpClientFactory httpClientFactory;
    private readonly ILogger<IssueInvoiceServerCommandHandler> logger;

    public IssueInvoiceServerCommandHandler(System.Net.Http.IHttpClientFactory httpClientFactory, ILogger<IssueInvoiceServerCommandHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<IssueInvoiceCommandResponse>> Handle(IssueInvoiceCommand request, CancellationToken cancellationToken)
    {
        try
        {
            using System.Net.Http.HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            ApiResult<IssueInvoiceCommandResponse> response = await httpClient.ApiResponseAsync<IssueInvoiceCommandResponse>(
                x => x.PostAsJsonAsync("/api/Invoices", request, cancellationToken));

            if (response.IsSuccess)
            {
                return await Result<IssueInvoiceCommandResponse>.SuccessAsync(response.Result);
            }
            else
            {
                // The status code is cast to its number; for example, a 400 Bad Request reply
                // yields 400 as the failure code.
                return await Result<IssueInvoiceCommandResponse>.FailAsync(response.FailureResult, (int)response.StatusCode);
            }
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Wystąpił błąd podczas wysyłania faktury do serwera");
            // No message or code goes with this failure, so the details exist only in the log.
            return await Result<IssueInvoiceCommandResponse>.FailAsync();
        }
    }
}
