namespace Lorvomex.Detal.Server.Auth.SecurityStamp;

/// <summary>
/// Synchronous store keyed by user id. AddOrUpdate both inserts and overwrites, and it returns a
/// string.
/// </summary>
public interface IAppUserSecurityStampContainer
{
    /// <summary>
    /// Get the user security stamp
    /// </summary>
    string Get(int userId);

    /// <summary>
    /// Add or update the user security stamp
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="securityStamp"></param>
    /// <returns></returns>
    string AddOrUpdate(int userId, string securityStamp);
}
