/*
 * Ends a single session: it revokes the refresh token and removes the session matching both the
 * user id and the sid, leaving that user's other sessions in place.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Services;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class RevokeTokenCommandHandler(IJwtTokenStore jwtTokenStore, IUserSessionStore sessionStore) : INotificationHandler<RevokeTokenCommand>
{
    public async Task Handle(RevokeTokenCommand notification, CancellationToken cancellationToken)
    {
        // The same user id and sid pair keys both stores, just as the login handler saved them.
        await jwtTokenStore.RevokeRefreshTokenAsync(notification.UserId, notification.Sid);
        await sessionStore.RemoveSessionAsync(notification.UserId, notification.Sid);
    }
}
