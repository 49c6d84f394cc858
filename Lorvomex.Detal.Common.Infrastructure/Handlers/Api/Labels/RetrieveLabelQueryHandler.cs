/*
 * Retrieves one label by id from the server with a GET and maps the API outcome into the shared
 * Result wrapper. It passes on either the label payload or the server's messages and error code.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Labels;

public class RetrieveLabelQueryHandler : IRequestHandler<RetrieveLabelQuery, IResult<RetrieveLabelQuery.Response>>
{
    private readonly System.Net.Http.IHttpClientFactory httpClientFactory;

    public RetrieveLabelQueryHandler(System.Net.Http.IHttpClientFactory httpClientFactory) => this.httpClientFactory = httpClientFactory;

    public async Task<IResult<RetrieveLabelQuery.Response>> Handle(RetrieveLabelQuery request, CancellationToken cancellationToken)
    {
        using System.Net.Http.HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        // The id is interpolated into the route, so id 42 requests /api/Labels/42. Exceptions
        // thrown while sending are not caught here.
        ApiResult<RetrieveLabelQuery.Response> response = await httpClient.ApiResponseAsync<RetrieveLabelQuery.Response>(x => x.GetAsync($"/api/Labels/{request.Id}"));
        if (response.IsSuccess)
        {
            return Result<RetrieveLabelQuery.Response>.Success(response.Result);
        }
        else
        {
            // Several server messages become one newline-separated failure text.
            return Result<RetrieveLabelQuery.Response>.Fail(string.Join(Environment.NewLine, response.FailedResponse.Messages), response.FailedResponse.ErrorCode);
        }
    }
}
