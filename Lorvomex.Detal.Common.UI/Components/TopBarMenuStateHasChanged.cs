/*
 * Parameterless callback raised when the top bar menu state changes.
 */
namespace Lorvomex.Detal.Common.UI.Components
{
    public delegate void TopBarMenuStateHasChanged();
}
