/*
 * Writes one UserLoginHistory row per login notification, stamped with the UTC time at which the
 * handler runs. Any exception from the insert is logged and swallowed, so a failed history write
 * does not reach whoever published the notification.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Entities;
using MediatR;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class LoggedInUserCommandHandler(DapperRepository dapperRepository, ILogger<LoggedInUserCommandHandler> logger) : INotificationHandler<LoggedInUserCommand>
{
    public async Task Handle(LoggedInUserCommand notification, CancellationToken cancellationToken)
    {
        try
        {
            // The time comes from DateTime.UtcNow at handling, not from the notification, so any
            // queue delay shifts the recorded time.
            await dapperRepository.InsertAsync(new UserLoginHistory
            {
                LogInDateUtc = DateTime.UtcNow, Type = notification.Type, UserId = notification.UserId
            });
        }
        catch (Exception e)
        {
            logger.LogError(e, "Wystąpił błąd podczas zapisu informacji o zalogowaniu użytkownika");
        }
    }
}
