namespace Lorvomex.Detal.Server.Auth.Services;

/// <summary>
/// The app user can hold groups and permissions, extend with ne ones if needed
/// </summary>
public interface ICurrentAppUserService
{
    /// <summary>
    /// Nullable, so callers must handle the case where no user is resolved.
    /// </summary>
    Abstractions.CurrentAppUser? User();
}
