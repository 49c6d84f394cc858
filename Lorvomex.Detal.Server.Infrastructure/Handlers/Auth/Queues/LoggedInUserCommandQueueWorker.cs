/*
 * Supplies LoggedInUserCommandQueue as the queue type of the generic background worker. The
 * service provider, queue and logger go straight to the base class, and this class adds no
 * behaviour of its own.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Infrastructure.Services;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queues;

public class LoggedInUserCommandQueueWorker : GenericBackgroundQueueWorker<LoggedInUserCommandQueue>
{
    public LoggedInUserCommandQueueWorker(
        IServiceProvider serviceProvider,
        LoggedInUserCommandQueue backgroundTaskQueue,
        ILogger<LoggedInUserCommandQueueWorker> logger)
        : base(serviceProvider, backgroundTaskQueue, logger)
    {
    }
}
