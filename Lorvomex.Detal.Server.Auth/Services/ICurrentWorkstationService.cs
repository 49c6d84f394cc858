/*
 * Exposes the current workstation, which may be null.
 */
namespace Lorvomex.Detal.Server.Auth.Services;

public interface ICurrentWorkstationService
{
    Abstractions.CurrentWorkstation? Workstation();
}
