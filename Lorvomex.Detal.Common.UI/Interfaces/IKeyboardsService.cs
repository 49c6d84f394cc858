/*
 * Combines an input's current text with a keyboard value and returns the new text, with numeric,
 * general and set variants.
 */
namespace Lorvomex.Detal.Common.UI.Interfaces
{
    public interface IKeyboardsService
    {
        string AddNumericKeyboardText(string inputValue, string keyboardValue);
        string AddKeyboardText(string inputValue, string keyboardValue);
        string SetInnputText(string InputValue, string keyboardValue);
    }
}
