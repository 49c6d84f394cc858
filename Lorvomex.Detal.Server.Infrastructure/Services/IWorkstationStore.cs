using Lorvomex.Detal.Server.Auth.Abstractions;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

/// <summary>
/// An unknown id is an expected outcome here, reported through the nullable result.
/// </summary>
public interface IWorkstationStore
{
    /// <summary>
    /// Zwraca stację o podanym Id lub null, jeśli nie istnieje.
    /// </summary>
    /// <param name="workstationId">Id stacji do pobrania.</param>
    Task<Workstation?> FindById(int workstationId);
}
