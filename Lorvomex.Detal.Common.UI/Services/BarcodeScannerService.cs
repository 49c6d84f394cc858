/*
 * Passes barcodes from JavaScript to .NET subscribers through the NewBarcodeScanned event.
 */
using Microsoft.JSInterop;

using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Services;

public class BarcodeScannerService : IBarcodeScannerService
{
    public event NewBarcodeScannedDelegate NewBarcodeScanned;

    /// <summary>
    /// JavaScript calls this by name; it does nothing when nobody has subscribed.
    /// </summary>
    [JSInvokable]
    public void BarcodeScanned(string code)
    {
        NewBarcodeScanned?.Invoke(code);
    }
}
