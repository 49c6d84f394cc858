using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Client.Auth.Services;

/// <summary>
/// This class is used only for function <see cref="HasAccess"/>
/// </summary>
public interface IUserPermissionValidator
{
    /// <summary>
    /// False for any permission that the current token does not grant.
    /// </summary>
    bool HasAccess(Permission permission);
}
