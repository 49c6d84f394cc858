/*
 * Renews the session. The handler reads the current access and refresh tokens from the token
 * container, sends both to /api/Auth/Refresh, and replaces them with the pair the server returns.
 * When the server rejects the refresh, both tokens are removed and logout is signalled, so a
 * failed refresh ends the local session.
 */
using System.Net.Http.Json;
using MediatR;
using Lorvomex.Detal.Client.Auth.Providers;
using Lorvomex.Detal.Client.Auth.Services;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Auth.Commands;

public class RefreshTokenCommandHandler : IRequestHandler<RefreshTokenCommand, IResult>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ITokenContainer tokenContainer;
    private readonly IJwtAuthStateProvider jwtAuthStateProvider;
    private readonly IUserPermissionManager userPermissionManager;

    public RefreshTokenCommandHandler(IHttpClientFactory httpClientFactory, ITokenContainer tokenContainer, IJwtAuthStateProvider jwtAuthStateProvider, IUserPermissionManager userPermissionManager)
    {
        this.httpClientFactory = httpClientFactory;
        this.tokenContainer = tokenContainer;
        this.jwtAuthStateProvider = jwtAuthStateProvider;
        this.userPermissionManager = userPermissionManager;
    }

    public async Task<IResult> Handle(RefreshTokenCommand request, CancellationToken cancellationToken)
    {
        // Whatever Get returns for each key is sent as-is, with no local check before the request.
        var token = tokenContainer.Get("accessToken");
        var refreshToken = tokenContainer.Get("refreshToken");

        // The server-side command shares its name with the handled client command, which is why it
        // is written with its full namespace.
        var command = new Lorvomex.Detal.Server.Application.Features.Auth.Commands.RefreshTokenCommand(token, refreshToken);

        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        var apiResult = await httpClient.ApiResponseAsync<RefreshTokenCommandResponse>(x => x.PostAsJsonAsync<Server.Application.Features.Auth.Commands.RefreshTokenCommand>("/api/Auth/Refresh", command, cancellationToken));

        if (apiResult.IsSuccess)
        {
            tokenContainer.AddOrUpdate("accessToken", apiResult.Result.Token);
            tokenContainer.AddOrUpdate("refreshToken", apiResult.Result.RefreshToken);

            // On success only the permission manager is notified; the auth state provider is not
            // told of a new login.
            userPermissionManager.NotifyTokenChanged();

            return await Result.SuccessAsync();
        }
        else
        {
            // After a rejected refresh both keys are gone, so from here on the user is treated as
            // logged out.
            tokenContainer.Remove("accessToken");
            tokenContainer.Remove("refreshToken");
            jwtAuthStateProvider.NotifyUserLogout();
            userPermissionManager.NotifyTokenChanged();
            // FailAsync carries no message, so callers only learn that the refresh failed, not
            // why.
            return await Result.FailAsync();
        }
    }
}
