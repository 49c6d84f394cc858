/*
 * Signs a user in with user name and password. The handler posts a password token request,
 * carrying the workstation id and client version, to /api/Auth/Token. On success it saves the
 * access and refresh tokens and notifies the auth state provider, the permission manager and
 * MediatR subscribers. A failed response clears both tokens and signals logout before returning
 * the translated error. Any exception is logged and returned as a failed result, so callers get an
 * IResult rather than an exception.
 */
using System.Net.Http.Json;
using MediatR;
using Microsoft.Extensions.Logging;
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

public class LoginCommandHandler : IRequestHandler<LoginCommand, IResult>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ITokenContainer tokenContainer;
    private readonly IJwtAuthStateProvider jwtAuthStateProvider;
    private readonly IUserPermissionManager userPermissionManager;
    private readonly ILogger<LoginCommandHandler> logger;
    private readonly ITranslator translator;
    private readonly IMediator mediator;
    private readonly IEnvironmentSpecificInfo environmentSpecificInfo;

    public LoginCommandHandler(IHttpClientFactory httpClientFactory, ITokenContainer tokenContainer, IJwtAuthStateProvider jwtAuthStateProvider,
        IUserPermissionManager userPermissionManager, ILogger<LoginCommandHandler> logger, ITranslator translator, IMediator mediator, IEnvironmentSpecificInfo environmentSpecificInfo)
    {
        this.httpClientFactory = httpClientFactory;
        this.tokenContainer = tokenContainer;
        this.jwtAuthStateProvider = jwtAuthStateProvider;
        this.userPermissionManager = userPermissionManager;
        this.logger = logger;
        this.translator = translator;
        this.mediator = mediator;
        this.environmentSpecificInfo = environmentSpecificInfo;
    }

    public async Task<IResult> Handle(LoginCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // No x-api-version header is added here, unlike the card login, so the request goes
            // out with the named client's own defaults.
            var command = new IssueTokenByPasswordCommand(request.WorkstationId, request.UserName, request.Password, environmentSpecificInfo.Version);

            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
            var apiResult = await httpClient.ApiResponseAsync<IssueTokenCommandResponse>(x => x.PostAsJsonAsync<IssueTokenByPasswordCommand>("/api/Auth/Token", command, cancellationToken));

            if (apiResult.IsSuccess)
            {
                // Tokens are stored before the notifications so that handlers reacting to them can
                // already read the new tokens.
                tokenContainer.AddOrUpdate("accessToken", apiResult.Result.Token);
                tokenContainer.AddOrUpdate("refreshToken", apiResult.Result.RefreshToken);

                jwtAuthStateProvider.NotifyUserAuthentication();
                userPermissionManager.NotifyTokenChanged();
                // Publish awaits the notification handlers. An exception from one of them lands in
                // the catch below, so the call returns a failed result even though the tokens stay
                // stored.
                await mediator.Publish(new LoginNotification());

                return Result.Success();
            }
            else
            {
                // Clearing both keys on failure means a rejected password also ends any session
                // that was active before the call.
                tokenContainer.Remove("accessToken");
                tokenContainer.Remove("refreshToken");

                jwtAuthStateProvider.NotifyUserLogout();
                userPermissionManager.NotifyTokenChanged();
                return Result.Fail(translator.Translate(apiResult));
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the HTTP call or from the notification steps end up here. The
            // translator turns the exception into the caller's message, using the expected
            // response type.
            logger.LogError(ex, "Błąd w LoginCommandHandler");
            return Result.Fail(translator.Translate<IssueTokenCommandResponse>(ex));
        }
    }
}
