/*
 * Runs a background sweep every minute that passes a cutoff time to a session-deleting stored
 * procedure. The timer is created idle in the constructor, armed by StartAsync and stopped by
 * StopAsync. Each tick resolves a repository in a new scope so nothing outlives the run.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Abstractions;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Auth.Services;

public class RemoveExpiredSessionsService : IHostedService, IDisposable
{
    private readonly IServiceProvider serviceProvider;
    private readonly JwtOptions options;
    private readonly ILogger<RemoveExpiredSessionsService> logger;
    private readonly Timer timer;
    private bool disposedValue;

    public RemoveExpiredSessionsService(IServiceProvider serviceProvider, IOptions<JwtOptions> options, ILogger<RemoveExpiredSessionsService> logger)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
        this.options = options.Value;
        this.timer = new Timer(runMethod);
    }

    private void runMethod(object? obj)
    {
        try
        {
            using var scope = serviceProvider.CreateScope();
            var dapperRepository = scope.ServiceProvider.GetRequiredService<DapperRepository>();
            var parameters = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@DateUtc", SqlDbType.DateTime) { Value = DateTime.UtcNow.AddMinutes(options.SessionExpireInMinutes * -1) });
            dapperRepository.ExecuteProcedure("pos.UserSessions_DeleteExpired", parameters);
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the next tick a minute later tries again.
            logger.LogError(ex, "Exception occured while trying to remove expired user sessions");
        }

    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The first sweep runs one minute after start, then one runs every minute.
        timer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Infinite due time and period stop further ticks; a tick already running is not waited
        // for.
        timer.Change(Timeout.Infinite, Timeout.Infinite);
        return Task.CompletedTask;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                timer?.Dispose();
            }
            disposedValue = true;
        }
    }


    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
