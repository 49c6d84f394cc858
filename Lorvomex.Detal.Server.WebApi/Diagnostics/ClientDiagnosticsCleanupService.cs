/*
 * Runs as a hosted background task that deletes expired diagnostic bundles through the storage
 * object. It cleans once at startup and then once a day until the host stops.
 */
using Microsoft.Extensions.Hosting;

namespace Lorvomex.Detal.Server.WebApi.Diagnostics;

public sealed class ClientDiagnosticsCleanupService : BackgroundService
{
    private readonly ClientDiagnosticsStorage storage;
    private readonly ILogger<ClientDiagnosticsCleanupService> logger;

    public ClientDiagnosticsCleanupService(
        ClientDiagnosticsStorage storage,
        ILogger<ClientDiagnosticsCleanupService> logger)
    {
        this.storage = storage;
        this.logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // This first pass runs before any wait, so old bundles go right after startup instead of a
        // day later.
        Clean();
        using var timer = new PeriodicTimer(TimeSpan.FromDays(1));
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            Clean();
        }
    }

    /// <summary>
    /// Every exception is logged and swallowed, so one failed pass cannot end ExecuteAsync and stop
    /// the daily loop.
    /// </summary>
    private void Clean()
    {
        try
        {
            storage.DeleteExpiredBundles(DateTime.UtcNow);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Nie udało się usunąć starych paczek diagnostycznych");
        }
    }
}
