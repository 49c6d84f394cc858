/*
 * Shared application state flag that controls whether a scanned barcode may add a product.
 */
using Lorvomex.Detal.Common.UI.Models;
namespace Lorvomex.Detal.Common.UI.Interfaces
{
    public interface IApplicationState
    {
        bool CanAddProductFromScannedBarCode { get; set; }
    }
}
