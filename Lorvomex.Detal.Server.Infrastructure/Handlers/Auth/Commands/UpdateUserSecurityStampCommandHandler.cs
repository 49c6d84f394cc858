/*
 * Handles UpdateUserSecurityStampCommand by generating a new security stamp and storing it for the
 * user through the stamp manager. It is a notification handler, so it is reached through Publish.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.SecurityStamp;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class UpdateUserSecurityStampCommandHandler(IAppUserSecurityStampManager appUserSecurityStampManager) : INotificationHandler<UpdateUserSecurityStampCommand>
{
    private readonly IAppUserSecurityStampManager appUserSecurityStampManager = appUserSecurityStampManager;

    public async Task Handle(UpdateUserSecurityStampCommand notification, CancellationToken cancellationToken)
    {
        await appUserSecurityStampManager.Update(notification.UserId, SecurityStampGenerator.Generate());
    }
}
