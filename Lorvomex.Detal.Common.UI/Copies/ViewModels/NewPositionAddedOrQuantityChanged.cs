/*
 * Asynchronous callback that receives a sale document position that was added or whose quantity
 * changed.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels
{
    public delegate Task NewPositionAddedOrQuantityChanged(SaleDocumentPositionViewModel position);
}
