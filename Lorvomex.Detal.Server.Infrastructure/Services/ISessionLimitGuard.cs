/*
 * Declares an asynchronous check of whether the session limit has been exceeded.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Services;

public interface ISessionLimitGuard
{
    Task<bool> IsLimitExceededAsync();
}
