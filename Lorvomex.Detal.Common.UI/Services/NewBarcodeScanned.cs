/*
 * Asynchronous callback that receives each scanned barcode string.
 */
namespace Lorvomex.Detal.Common.UI.Services
{
    public delegate Task NewBarcodeScannedDelegate(string code);
}
