/*
 * Thread-safe in-memory map from user id to security stamp; a later write for an id replaces the
 * earlier one.
 */
using System.Collections.Concurrent;

namespace Lorvomex.Detal.Server.Auth.SecurityStamp;
public class AppUserSecurityStampContainer : IAppUserSecurityStampContainer
{
    private ConcurrentDictionary<int, string> securityStamps;
    public AppUserSecurityStampContainer()
    {
        securityStamps = new ConcurrentDictionary<int, string>();
    }

    public string AddOrUpdate(int userId, string securityStamp)
    {
        return securityStamps.AddOrUpdate(userId, securityStamp,
            (Id, _) => securityStamp);
    }

    /// <summary>
    /// Yields null when no stamp has been stored for the id.
    /// </summary>
    public string? Get(int userId)
    {
        return securityStamps.GetValueOrDefault(userId);
    }
}
