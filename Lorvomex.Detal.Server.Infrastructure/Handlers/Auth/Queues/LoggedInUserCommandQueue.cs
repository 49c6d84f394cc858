/*
 * Queues LoggedInUserCommand notifications for background processing. Each enqueued command
 * becomes a delegate; when that delegate runs with a service scope and token, it resolves
 * IMediator from that scope and publishes the command.
 */
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Infrastructure.Services;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queues;

public class LoggedInUserCommandQueue : GenericBackgroundQueue
{
    public LoggedInUserCommandQueue(int capacity)
        : base(capacity)
    {
    }

    public ValueTask EnqueueAsync(LoggedInUserCommand command)
        => base.EnqueueAsync(async (scope, token) =>
            await scope.ServiceProvider.GetRequiredService<MediatR.IMediator>().Publish(command, token));
}
