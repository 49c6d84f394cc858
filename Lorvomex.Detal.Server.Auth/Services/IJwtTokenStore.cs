namespace Lorvomex.Detal.Server.Auth.Services;

/// <summary>
/// Refresh tokens are stored per user and per session id (sid). The one-argument revoke targets
/// every token of the user, and the two-argument revoke targets one session.
/// </summary>
public interface IJwtTokenStore
{
    /// <summary>
    /// Saves the refresh token for the user
    /// </summary>
    /// <param name="userId">The unique user id</param>
    /// <param name="token">The refresh token</param>
    /// <param name="sid">The unique session identifier for the user</param>
    /// <param name="expireDate">The expire date in UTC</param>
    /// <param name="generateDate">The generate date in UTC</param>
    /// <returns></returns>
    Task<bool> SaveRefreshTokenAsync(int userId, string token, Guid sid, DateTime expireDate, DateTime generateDate);

    /// <summary>
    /// Revoke the refresh token for the user
    /// </summary>
    /// <param name="userId">The unique user id</param>
    /// <returns></returns>
    Task<bool> RevokeRefreshTokenAsync(int userId, Guid sid);

    /// <summary>
    /// Revoke the refresh tokens for the user
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<bool> RevokeRefreshTokenAsync(int userId);
}
