/*
 * Checks the password-based query against the server without signing in. The query is posted
 * unchanged to /api/Auth/HasAccess, and the response becomes either success or a failure carrying
 * the server's error code. No tokens or auth state are touched.
 */
using System.Net.Http.Json;
using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Auth.Queries;

public class HasPermissionByPasswordQueryHandler : IRequestHandler<HasPermissionByPasswordQuery, IResult>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ITranslator translator;

    public HasPermissionByPasswordQueryHandler(IHttpClientFactory httpClientFactory, ITranslator translator)
    {
        this.httpClientFactory = httpClientFactory;
        this.translator = translator;
    }

    public async Task<IResult> Handle(HasPermissionByPasswordQuery request, CancellationToken cancellationToken)
    {
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        // This uses the same endpoint as the card-number check but without the x-api-version
        // header. The query object is serialized directly as the body.
        var apiResult = await httpClient.ApiResponseAsync(x => x.PostAsJsonAsync<HasPermissionByPasswordQuery>("/api/Auth/HasAccess", request));
        
        if (apiResult.IsSuccess)
            return Result.Success();
        else
            return Result.Fail(apiResult.FailedResponse.ErrorCode);
    }

}
