/*
 * Loads the full list of labels from the server with one GET and maps the API result into the
 * shared Result wrapper. The class is internal to its assembly, and each call creates and disposes
 * its own client from the factory.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Labels;

internal class RetrieveAllLabelsQueryHandler : IRequestHandler<RetrieveAllLabelsQuery, IResult<RetrieveAllLabelsQuery.Response>>
{
    private readonly System.Net.Http.IHttpClientFactory httpClientFactory;

    public RetrieveAllLabelsQueryHandler(System.Net.Http.IHttpClientFactory httpClientFactory) => this.httpClientFactory = httpClientFactory;

    public async Task<IResult<RetrieveAllLabelsQuery.Response>> Handle(RetrieveAllLabelsQuery request, CancellationToken cancellationToken)
    {
        using System.Net.Http.HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        // Exceptions thrown while sending are not caught here and propagate to the caller.
        ApiResult<RetrieveAllLabelsQuery.Response> response = await httpClient.ApiResponseAsync<RetrieveAllLabelsQuery.Response>(x => x.GetAsync("/api/Labels"));
        if (response.IsSuccess)
        {
            return Result<RetrieveAllLabelsQuery.Response>.Success(response.Result);
        }
        else
        {
            // The server's messages are joined with line breaks into one failure text, which is
            // returned together with the server's error code.
            return Result<RetrieveAllLabelsQuery.Response>.Fail(string.Join(Environment.NewLine, response.FailedResponse.Messages), response.FailedResponse.ErrorCode);
        }
    }
}
