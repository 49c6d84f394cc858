/*
 * Raises events that show or hide a busy indicator. A delayed variant shows it only if the work is
 * still running.
 */
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Services;

public class WaiterService : IWaiterService
{
    public event WaiterVisibilityChangeDelegate? OnHideWaiter;
    public event WaiterVisibilityChangeDelegate? OnShowWaiter;

    public void HideWaiter()
    {
        OnHideWaiter?.Invoke();
    }

    public void ShowWaiter()
    {
        OnShowWaiter?.Invoke();
    }

    public async Task ShowDelayedWaiter(CancellationToken token)
    {
        // The delay itself does not watch the token, so it always lasts 333 ms. Work that cancels
        // the token within that time never shows the indicator.
        await Task.Delay(333);
        if (token.IsCancellationRequested == false)
            OnShowWaiter?.Invoke();
    }
}
