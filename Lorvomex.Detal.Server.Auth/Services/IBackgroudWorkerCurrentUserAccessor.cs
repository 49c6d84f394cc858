/*
 * Lets background work get or set the current user, which may be null.
 */
namespace Lorvomex.Detal.Server.Auth.Services;

public interface IBackgroudWorkerCurrentUserAccessor
{
    Abstractions.CurrentAppUser? CurrentUser { get; set; }
}
