/*
 * Shows and hides a waiter, with matching show and hide events; ShowDelayedWaiter is asynchronous
 * and accepts a cancellation token.
 */
using Lorvomex.Detal.Common.UI.Pages;
using Lorvomex.Detal.Common.UI.Services;
namespace Lorvomex.Detal.Common.UI.Interfaces
{
    public interface IWaiterService
    {
        event WaiterVisibilityChangeDelegate OnHideWaiter;
        event WaiterVisibilityChangeDelegate OnShowWaiter;
        void ShowWaiter();
        Task ShowDelayedWaiter(CancellationToken token);
        void HideWaiter();
    }
}
