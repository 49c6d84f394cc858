using System.Threading.Channels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Services;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

/// <summary>
/// The caller's identity is captured at enqueue time, because the worker runs outside the original
/// request.
/// </summary>
public record GenericBackgroundQueueTask(CurrentAppUser? CurrentUser, CurrentWorkstation? CurrentWorkstation,
    Func<IServiceScope, CancellationToken, ValueTask> WorkItem);

/// <summary>
/// Kolejka zadań wykonywanych w tle (o ograniczonej pojemności).
/// </summary>
public class GenericBackgroundQueue : IBackgroundQueueTask
{
    private readonly Channel<GenericBackgroundQueueTask> queue;

    public GenericBackgroundQueue(int capacity)
    {
        // Wait mode makes writers await while the queue is full instead of dropping items.
        // Capacity must be at least 1.
        queue = Channel.CreateBounded<GenericBackgroundQueueTask>(new BoundedChannelOptions(capacity) { FullMode = BoundedChannelFullMode.Wait });
    }

    /// <summary>
    /// Work queued through this overload runs with no user or workstation set.
    /// </summary>
    public ValueTask EnqueueAsync(Func<IServiceScope, CancellationToken, ValueTask> workItem)
        => EnqueueAsync(null, null, workItem);

    public ValueTask EnqueueAsync(CurrentAppUser? currentUser, CurrentWorkstation? currentWorkstation,
        Func<IServiceScope, CancellationToken, ValueTask> workItem)
        => queue.Writer.WriteAsync(new(currentUser, currentWorkstation, workItem));

    public ValueTask<GenericBackgroundQueueTask> DequeueAsync(CancellationToken cancellationToken)
        => queue.Reader.ReadAsync(cancellationToken);
}

/// <summary>
/// Wykonuje zadania z kolejki, każde we własnym scope, w imieniu użytkownika i stanowiska, które je zleciły.
/// </summary>
public abstract class GenericBackgroundQueueWorker<TQueue>(IServiceProvider serviceProvider, TQueue queue, ILogger logger)
    : BackgroundService where TQueue : GenericBackgroundQueue
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var task = await queue.DequeueAsync(stoppingToken);
                // Each task gets its own scope so scoped services are not shared between tasks.
                // The scope is disposed once the work item finishes.
                using var scope = serviceProvider.CreateScope();
                // Set before the item runs so that services resolved inside it see the user and
                // workstation that enqueued it.
                scope.ServiceProvider.GetRequiredService<IBackgroudWorkerCurrentUserAccessor>().CurrentUser = task.CurrentUser;
                scope.ServiceProvider.GetRequiredService<IBackgroudWorkerCurrentWorkstationAccessor>().CurrentWorkstation = task.CurrentWorkstation;
                await task.WorkItem(scope, stoppingToken);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
            }
            catch (Exception e)
            {
                // A failing item is logged and the loop moves on. A cancellation not caused by
                // shutdown is also logged here.
                logger.LogError(e, "Błąd podczas wykonywania zadania z kolejki {Queue}", typeof(TQueue).Name);
            }
        }
    }
}
