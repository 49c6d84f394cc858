/*
 * Adds token refresh handling and current-user lookup to the permission check.
 */
namespace Lorvomex.Detal.Client.Auth.Services;


public interface IUserPermissionManager : IUserPermissionValidator
{
    void NotifyTokenChanged();
    CurrentUser GetCurrentUser();
}
