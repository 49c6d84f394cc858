/*
 * BarcodeScanned takes a code, and NewBarcodeScanned delivers codes to asynchronous subscribers.
 */
using Lorvomex.Detal.Common.UI.Services;

namespace Lorvomex.Detal.Common.UI.Interfaces
{
    public interface IBarcodeScannerService
    {
        event NewBarcodeScannedDelegate NewBarcodeScanned;

        void BarcodeScanned(string code);
    }
}
