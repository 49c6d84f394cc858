/*
 * Declares a queue of background work: callers enqueue a delegate with the current user and
 * workstation, and a consumer dequeues it as a GenericBackgroundQueueTask.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Server.Auth.Abstractions;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

public interface IBackgroundQueueTask
{
    /// <summary>
    /// Whoever runs the work item supplies its service scope and cancellation token.
    /// </summary>
    ValueTask EnqueueAsync(CurrentAppUser currentUser,
                           CurrentWorkstation currentWorkstation,
                           Func<IServiceScope, CancellationToken, ValueTask> workItem);
    ValueTask<GenericBackgroundQueueTask> DequeueAsync(CancellationToken cancellationToken);
}
