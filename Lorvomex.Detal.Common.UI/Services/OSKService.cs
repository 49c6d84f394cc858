/*
 * Relays on-screen keyboard visibility signals between components. Each Raise method invokes its
 * event, and does nothing when no handler is attached.
 */
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Services;

public class OSKService : IOSKService
{
    public event Action? KeyboardHiden;
    public event Action? KeyboardShown;
    public event Action? NumericKeyboardShown;
    public event NumericKeyboardShowingDelegate? NumericKeyboardShowing;

    public void RaiseKeyboardHidden()
    {
        KeyboardHiden?.Invoke();
    }

    public void RaiseKeyboardShown()
    {
        KeyboardShown?.Invoke();
    }

    public void RaiseNumericKeyboardShowing(string elementId, KeyboardShowingOptions options)
    {
        // The element id and options are passed unchanged to listeners before the numeric keyboard
        // appears.
        NumericKeyboardShowing?.Invoke(elementId, options);
    }

    public void RaiseNumericKeyboardShown()
    {
        NumericKeyboardShown?.Invoke();
    }
}
