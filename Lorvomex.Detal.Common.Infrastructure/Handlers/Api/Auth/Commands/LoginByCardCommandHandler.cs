/*
 * Signs a user in with a card number. The handler posts a token request to /api/Auth/Token with an
 * x-api-version header of 2.0 and stores the returned access and refresh tokens. It then tells the
 * auth state provider, the permission manager and MediatR notification handlers that the user is
 * authenticated. A failed response instead clears both stored tokens, signals logout and returns
 * the translated error.
 */
using System.Net.Http.Json;
using MediatR;
using Lorvomex.Detal.Client.Auth.Providers;
using Lorvomex.Detal.Client.Auth.Services;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Features.Auth.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Auth.Commands;

public class LoginByCardCommandHandler : IRequestHandler<LoginByCardCommand, IResult>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ITokenContainer tokenContainer;
    private readonly IJwtAuthStateProvider jwtAuthStateProvider;
    private readonly IUserPermissionManager userPermissionManager;
    private readonly ITranslator translator;
    private readonly IMediator mediator;
    private readonly IEnvironmentSpecificInfo environmentSpecificInfo;

    public LoginByCardCommandHandler(IHttpClientFactory httpClientFactory, ITokenContainer tokenContainer, IJwtAuthStateProvider jwtAuthStateProvider, IUserPermissionManager userPermissionManager, ITranslator translator, IMediator mediator, IEnvironmentSpecificInfo environmentSpecificInfo)
    {
        this.httpClientFactory = httpClientFactory;
        this.tokenContainer = tokenContainer;
        this.jwtAuthStateProvider = jwtAuthStateProvider;
        this.userPermissionManager = userPermissionManager;
        this.translator = translator;
        this.mediator = mediator;
        this.environmentSpecificInfo = environmentSpecificInfo;
    }

    public async Task<IResult> Handle(LoginByCardCommand request, CancellationToken cancellationToken)
    {
        // The client's version from environmentSpecificInfo travels in the same request as the
        // workstation id and card number.
        var command = new IssueTokenByCardNumberCommand(request.WorkstationId, request.CardNumber, environmentSpecificInfo.Version);

        // The factory hands out a new HttpClient per call, and it is disposed at the end of the
        // method, so the header added below only affects this one request.
        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        var apiResult = await httpClient.ApiResponseAsync<IssueTokenCommandResponse>(x => {
            x.DefaultRequestHeaders.Add("x-api-version", "2.0");
            return x.PostAsJsonAsync<IssueTokenByCardNumberCommand>("/api/Auth/Token", command, cancellationToken);
        });

        if (apiResult.IsSuccess)
        {
            // Both tokens are written before any notification fires, so listeners that read the
            // token container already see the new pair.
            tokenContainer.AddOrUpdate("accessToken", apiResult.Result.Token);
            tokenContainer.AddOrUpdate("refreshToken", apiResult.Result.RefreshToken);

            jwtAuthStateProvider.NotifyUserAuthentication();
            // The permission manager is told on both branches, because its view of the stored
            // token changes whether the tokens were saved or removed.
            userPermissionManager.NotifyTokenChanged();
            await mediator.Publish(new LoginNotification());
            return Result.Success();
        }
        else
        {
            // A failed card login leaves no earlier tokens behind: both keys are removed and
            // logout is signalled, even if a session was active before the call.
            tokenContainer.Remove("accessToken");
            tokenContainer.Remove("refreshToken");

            jwtAuthStateProvider.NotifyUserLogout();
            userPermissionManager.NotifyTokenChanged();
            return Result.Fail(translator.Translate(apiResult));
        }
    }

}
