/*
 * Kinds of customizable dialog: information or warning.
 */
namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public enum CustomizableDialogType
{
    Information,
    Warning,
}
