/*
 * Counts active sessions, and refreshes or removes one session of a user by session id or removes
 * all of that user's sessions.
 */
namespace Lorvomex.Detal.Server.Auth.Services;

public interface IUserSessionStore
{
    Task<int> RetrieveActiveSessionCountAsync();

    Task<bool> RefreshSessionAsync(int userId, Guid sid);

    Task<bool> RemoveSessionAsync(int userId, Guid sid);

    Task<bool> RemoveSessionAsync(int userId);
}
