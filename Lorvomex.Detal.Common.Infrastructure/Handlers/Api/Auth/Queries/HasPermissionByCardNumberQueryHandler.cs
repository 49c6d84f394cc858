/*
 * Asks the server whether the card number in the query grants access. The handler posts the query
 * itself to /api/Auth/HasAccess with an x-api-version header of 2.0 and maps the answer to a plain
 * success or failure. No tokens or auth state are touched; the outcome is reported only through
 * the returned result.
 */
using System.Net.Http.Json;
using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Auth.Queries;

public class HasPermissionByCardNumberQueryHandler : IRequestHandler<HasPermissionByCardNumberQuery, IResult>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ITranslator translator;

    public HasPermissionByCardNumberQueryHandler(IHttpClientFactory httpClientFactory, ITranslator translator)
    {
        this.httpClientFactory = httpClientFactory;
        this.translator = translator;
    }

    public async Task<IResult> Handle(HasPermissionByCardNumberQuery request, CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        // The non-generic ApiResponseAsync is used because only success or failure matters and no
        // response body is read.
        var apiResult = await httpClient.ApiResponseAsync(x => {
            x.DefaultRequestHeaders.Add("x-api-version", "2.0");
            return x.PostAsJsonAsync<HasPermissionByCardNumberQuery>("/api/Auth/HasAccess", request);
        });

        if (apiResult.IsSuccess)
            return Result.Success();
        else
            return Result.Fail(apiResult.FailedResponse.ErrorCode);
    }

}
