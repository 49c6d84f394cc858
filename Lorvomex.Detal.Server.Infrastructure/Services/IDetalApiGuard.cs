/*
 * Declares a guard that throws when the API is unavailable and reports database-upgrade status.
 */
using Lorvomex.Detal.DataAccess;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

public interface IDetalApiGuard
{
    void ThrowIfApiNotAvailable();
    bool TryIsDbUpgraded();
}
