/*
 * Deletes expired refresh tokens in the background as a hosted service. The timer is created idle
 * in the constructor, armed by StartAsync and halted by StopAsync. Each tick opens its own service
 * scope to get a repository and runs the delete procedure with the current UTC time.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Auth.Services;

public class RemoveExpiredRefreshTokensService : IHostedService, IDisposable
{
    private readonly IServiceProvider serviceProvider;
    private readonly ILogger<RemoveExpiredRefreshTokensService> logger;
    private readonly Timer timer;
    private bool disposedValue;

    public RemoveExpiredRefreshTokensService(IServiceProvider serviceProvider, ILogger<RemoveExpiredRefreshTokensService> logger)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
        // A timer built with only a callback stays idle until Change gives it a due time.
        this.timer = new Timer(runMethod);
    }

    private void runMethod(object? obj)
    {
        try
        {
            // A fresh scope per tick, so the repository resolved here lives only for this run and
            // is disposed afterwards.
            using var scope = serviceProvider.CreateScope();
            var dapperRepository = scope.ServiceProvider.GetRequiredService <DapperRepository>();
            var parameters = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@DateUtc", SqlDbType.DateTime) { Value = DateTime.UtcNow });
            dapperRepository.ExecuteProcedure("pos.RefreshTokens_DeleteExpired", parameters);
        }
        catch (Exception ex)
        {
            // Exceptions are logged and not rethrown; one escaping a timer callback would end the
            // process.
            logger.LogError(ex,"Exception occured while trying to remove expired refresh tokens");
        }
        
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The first run comes an hour after start, then one every hour.
        timer.Change(TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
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
