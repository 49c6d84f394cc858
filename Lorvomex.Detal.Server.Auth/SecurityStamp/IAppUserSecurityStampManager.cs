namespace Lorvomex.Detal.Server.Auth.SecurityStamp;

/// <summary>
/// Asynchronous and keyed by user id, with the same key as the synchronous
/// IAppUserSecurityStampContainer.
/// </summary>
public interface IAppUserSecurityStampManager
{
    /// <summary>
    /// Get or set the security stamp for the selected user
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<string> Get(int userId);

    /// <summary>
    /// Update the security stamp for the selected user
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="securityStamp"></param>
    /// <returns></returns>
    Task Update(int userId, string securityStamp);
}
