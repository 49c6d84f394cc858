/*
 * Decides whether the API can serve requests by checking the configured connection string, then
 * the database connection and the installation mark. Database failures are rethrown as
 * DetalApiUnavailableException.
 */
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

public class DetalApiGuard(IConnectionStringContainer connectionStringContainer) : IDetalApiGuard
{
    public void ThrowIfApiNotAvailable()
    {
        // A missing connection string, or one that still matches Program.PlaceholderRegex, fails
        // before any database call is made.
        if (!connectionStringContainer.TryGet(Program.DefaultConnectionStringName, out var connectionString)
            || Program.PlaceholderRegex.IsMatch(connectionString))
            throw new DetalApiUnavailableException("Lorvomex Detal Api nie zostało skonfigurowane");

        try
        {
            var guard = new DetalServerGuard(connectionString);
            guard.CheckConnection();
            guard.CheckMark();
        }
        catch (DetalServerUnavailableException e)
        {
            throw new DetalApiUnavailableException(e.Message, e);
        }
    }

    /// <summary>
    /// Turns the guard's exception into false. Exceptions of any other type still propagate.
    /// </summary>
    public bool TryIsDbUpgraded()
    {
        try
        {
            ThrowIfApiNotAvailable();
            return true;
        }
        catch (DetalApiUnavailableException)
        {
            return false;
        }
    }
}
