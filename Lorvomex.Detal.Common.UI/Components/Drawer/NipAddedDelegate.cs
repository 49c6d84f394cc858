/*
 * Callback that receives the added nip as a string.
 */
namespace Lorvomex.Detal.Common.UI.Components.Drawer
{
    public delegate void NipAddedDelegate(string nip);
}
