/*
 * Handles a revoke-all notification by revoking refresh tokens and removing sessions by user id
 * alone, with no sid, unlike RevokeTokenCommandHandler.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Services;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class RevokeAllTokensCommandHandler(IJwtTokenStore jwtTokenStore, IUserSessionStore sessionStore) : INotificationHandler<RevokeAllTokensCommand>
{
    public async Task Handle(RevokeAllTokensCommand notification, CancellationToken cancellationToken)
    {
        // The awaits run in sequence, so if token revocation throws, the session removal never
        // runs.
        await jwtTokenStore.RevokeRefreshTokenAsync(notification.UserId);
        await sessionStore.RemoveSessionAsync(notification.UserId);
    }
}
