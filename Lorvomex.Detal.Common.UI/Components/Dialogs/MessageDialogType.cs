/*
 * Kinds of message dialog: information or warning.
 */
namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public enum MessageDialogType
{
	Information,
	Warning,
}
