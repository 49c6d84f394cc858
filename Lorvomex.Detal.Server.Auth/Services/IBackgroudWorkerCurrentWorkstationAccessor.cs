/*
 * Lets background work get or set the current workstation, which may be null.
 */
namespace Lorvomex.Detal.Server.Auth.Services;

public interface IBackgroudWorkerCurrentWorkstationAccessor
{
    Abstractions.CurrentWorkstation? CurrentWorkstation { get; set; }
}
