/*
 * On-screen keyboard events. Each Raise method pairs with one event, and NumericKeyboardShowing
 * carries the target element id and display options.
 */
namespace Lorvomex.Detal.Common.UI.Interfaces
{

    public interface IOSKService
    {
        event Action KeyboardHiden;
        event Action KeyboardShown;
        event Action NumericKeyboardShown;
        event NumericKeyboardShowingDelegate NumericKeyboardShowing;

        void RaiseKeyboardHidden();
        void RaiseKeyboardShown();
        void RaiseNumericKeyboardShown();
        void RaiseNumericKeyboardShowing(string elementId, KeyboardShowingOptions options);
    }
}
