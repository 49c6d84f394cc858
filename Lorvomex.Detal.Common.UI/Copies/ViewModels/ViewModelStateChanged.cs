/*
 * Parameterless callback raised when a view model's state changes.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels
{
    public delegate void ViewModelStateChanged();
}
