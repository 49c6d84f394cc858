/*
 * Reports whether the active session count has reached the licence's user limit.
 */
using System;
using System.Threading.Tasks;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.Server.Auth.Services;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

public class SessionLimitGuard : ISessionLimitGuard
{
    private readonly ILicenceService licenceService;
    private readonly IUserSessionStore sessionStore;

    public SessionLimitGuard(ILicenceService licenceService, IUserSessionStore sessionStore)
    {
        this.licenceService = licenceService;
        this.sessionStore = sessionStore;
    }

    public async Task<bool> IsLimitExceededAsync()
    {
        var licence = licenceService.GetLicence();
        // Without a readable licence, the limit is treated as exceeded.
        if (licence is null)
        {
            return true;
        }

        // A limit of zero means unlimited, so the session store is not queried.
        if (licence.UserLimit == 0)
        {
            return false;
        }

        var activeSessions = await sessionStore.RetrieveActiveSessionCountAsync();
        // With a limit of 5, five active sessions already count as exceeded.
        return activeSessions >= licence.UserLimit;
    }
}
