/*
 * Callback that receives the element id and options when a numeric keyboard is about to show.
 */
namespace Lorvomex.Detal.Common.UI.Interfaces
{
    public delegate void NumericKeyboardShowingDelegate(string elementId, KeyboardShowingOptions options);
}
