/*
 * Sits in the HTTP pipeline of the authenticated client. Before each request that is not a token
 * or refresh call, it sends a TryRefreshTokenCommand through MediatR. It then reads the current
 * access token from ITokenContainer and attaches it as a bearer header. Requests always continue
 * to the inner handler, whether or not a token is present.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Client.Auth.Providers;
using WellKnown = Lorvomex.Detal.Client.Auth.WellKnown;

namespace Lorvomex.Detal.Client.Auth.Middleware;

public class JwtAuthHeadersHandler : DelegatingHandler
{
    private readonly IMediator mediator;
    private readonly ITokenContainer tokenContainer;

    public JwtAuthHeadersHandler(IMediator mediator, ITokenContainer tokenContainer)
    {
        this.mediator = mediator;
        this.tokenContainer = tokenContainer;
        // Gives the handler its own transport, because the registration uses this handler as the
        // primary handler and nothing else supplies an inner one.
        InnerHandler = new HttpClientHandler();
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var reqStr = request.RequestUri!.AbsolutePath;
        // Requests whose path contains "auth/token" or "auth/refresh", in any letter case, go out
        // unchanged, without a refresh attempt or a header.
        if (!reqStr.Contains("auth/token", StringComparison.InvariantCultureIgnoreCase) &&
            !reqStr.Contains("auth/refresh", StringComparison.InvariantCultureIgnoreCase))
        {
            // The token is read after the refresh command completes, so the header carries
            // whatever token the refresh left in the container.
            await mediator.Send(new TryRefreshTokenCommand());
            var accessToken = tokenContainer.Get(WellKnown.AccessToken);
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("bearer", accessToken);
            }
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
