/*
 * Parameterless callback for waiter show and hide events.
 */
namespace Lorvomex.Detal.Common.UI.Interfaces
{
    public delegate void WaiterVisibilityChangeDelegate();
}
