/*
 * Logs the user out. The handler publishes a logout notification, asks the server to revoke the
 * session, then removes both stored tokens and signals logout to the auth state provider. It
 * returns success whatever the server answers.
 */
using MediatR;
using Lorvomex.Detal.Client.Auth.Providers;
using Lorvomex.Detal.Client.Auth.Services;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Auth.Commands;

public class LogoutCommandHandler : IRequestHandler<LogoutCommand, IResult>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ITokenContainer tokenContainer;
    private readonly IJwtAuthStateProvider jwtAuthStateProvider;
    private readonly IMediator mediator;

    public LogoutCommandHandler(IHttpClientFactory httpClientFactory, ITokenContainer tokenContainer, IJwtAuthStateProvider jwtAuthStateProvider, IMediator mediator)
    {
        this.httpClientFactory = httpClientFactory;
        this.tokenContainer = tokenContainer;
        this.jwtAuthStateProvider = jwtAuthStateProvider;
        this.mediator = mediator;
    }

    public async Task<IResult> Handle(LogoutCommand request, CancellationToken cancellationToken)
    {
        // The notification goes out before the tokens are removed, so its handlers run while both
        // tokens are still in the container.
        await mediator.Publish(new LogoutNotification());

        using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");
        try
        {
            // An empty body is posted and the response status is not checked. Any exception is
            // swallowed, so the local tokens are cleared even when the server cannot be reached.
            await httpClient.PostAsync("/api/Auth/Revoke", new StringContent(string.Empty));
        }
        catch (Exception)
        {
        }

        tokenContainer.Remove("accessToken");
        tokenContainer.Remove("refreshToken");
        jwtAuthStateProvider.NotifyUserLogout();

        return await Result.SuccessAsync();
    }
}
