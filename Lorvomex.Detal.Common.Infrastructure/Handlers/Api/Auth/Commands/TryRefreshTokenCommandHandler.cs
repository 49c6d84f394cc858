using System.IdentityModel.Tokens.Jwt;
using Lorvomex.Detal.Client.Auth.Providers;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Auth.Commands;

// Wysyłane przed każdym wywołaniem API: odświeża token, gdy zaraz wygaśnie.
public class TryRefreshTokenCommandHandler(ITokenContainer tokenContainer, IMediator mediator) : IRequestHandler<TryRefreshTokenCommand, IResult>
{
    private static readonly TimeSpan RefreshBeforeExpiration = TimeSpan.FromMinutes(1);

    public async Task<IResult> Handle(TryRefreshTokenCommand request, CancellationToken cancellationToken)
    {
        var accessToken = tokenContainer.Get(Client.Auth.WellKnown.AccessToken);
        // With no access or refresh token there is nothing to refresh, so this counts as success
        // and the call goes ahead.
        if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(tokenContainer.Get(Client.Auth.WellKnown.RefreshToken)))
            return Result.Success();

        // Decodes the token without checking its signature, so a malformed string throws here. A
        // refresh runs only when under one minute is left; e.g. ValidTo 10:00:30 at 10:00:00
        // leaves 30 s, so RefreshTokenCommand is sent.
        if (new JwtSecurityToken(accessToken).ValidTo - DateTime.UtcNow > RefreshBeforeExpiration)
            return Result.Success();

        return await mediator.Send(new RefreshTokenCommand(), cancellationToken);
    }
}
