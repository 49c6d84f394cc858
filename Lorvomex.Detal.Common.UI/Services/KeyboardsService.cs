/*
 * Turns on-screen keyboard key presses into the new text of an input field. SetInnputText handles
 * numeric amounts by passing each key to AddNumericKeyboardText, which allows at most one comma
 * and treats "b" as backspace. SetInnputText also stops input once two digits follow the comma.
 * AddKeyboardText handles free text, where "back" and "spacebar" are special keys.
 */
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Services;

public class KeyboardsService : IKeyboardsService
{
    public string SetInnputText(string InputValue, string keyboardValue)
    {
        if (InputValue != null)
        {
            int indOdPrzecinka = InputValue.IndexOf(',');

            // Keys still pass through when there is no comma yet. Backspace always passes, even
            // once two decimals are reached, so the user can delete them.
            if (indOdPrzecinka == -1 || keyboardValue == "b")
            {
                //brak przecinka w liczbie lub cofanie -> dodac cyfre
                InputValue = AddNumericKeyboardText(InputValue, keyboardValue);
            }
            else
            {
                // For example, with "12,34" the comma is at index 2 and the length is 5 = 2 + 3,
                // so a further "5" is ignored. With "12,3" the length is 4, so the "5" is added.
                if (InputValue.Length != indOdPrzecinka + 3 || keyboardValue == "b")
                    //po przecinku nie ma jeszcze dwóch cyfr -> dodajemy cyfrę
                    InputValue = AddNumericKeyboardText(InputValue, keyboardValue);
            }
        }
        else
        {
            // A null field is treated as empty, so the first key starts a new value.
            InputValue = AddNumericKeyboardText("", keyboardValue);
        }
        // Trim removes commas at both ends. A lone "," typed into an empty field therefore becomes
        // "", and ",5" becomes "5".
        InputValue = InputValue.StartsWith(',') ? InputValue.Trim(',') : InputValue;
        return InputValue;
    }

    public string AddNumericKeyboardText(string? inputValue, string keyboardValue)
    {
        var inputText = inputValue;
        if (keyboardValue == "b")
        {
            // Backspace on null or empty text gives "" rather than failing on Substring.
            if (!string.IsNullOrEmpty(inputText))
            {
                inputText = inputText.Substring(0, inputText.Length - 1);
            }
            else
            {
                inputText = "";
            }
        }
        else
        {
            // A comma is appended only when the text has no comma yet, so repeated comma presses
            // are ignored.
            if (
                    (
                        !(System.Linq.Enumerable.Any(inputText, p => p.Equals(','))) && keyboardValue.Equals(",")
                    )
               )
                inputText += ",";

            // Every key other than the comma is appended as is, with no check that it is a digit.
            if (!keyboardValue.Equals(","))
                inputText += keyboardValue;
        }
        return inputText;
    }

    public string AddKeyboardText(string inputValue, string keyboardValue)
    {
        var inputText = inputValue;
        // Key names are compared case-insensitively, so "Back" and "BACK" both delete.
        switch (keyboardValue.ToLower())
        {
            case "back":
                if (string.IsNullOrEmpty(inputText))
                    break;
                inputText = inputText.Substring(0, inputText.Length - 1);
                break;
            case "spacebar":
                inputText += " ";
                break;
            default:
                inputText += keyboardValue;
                break;
        }

        // Empty text comes back as null, for example after deleting the last character.
        return inputText == "" ? null : inputText;
    }
}
