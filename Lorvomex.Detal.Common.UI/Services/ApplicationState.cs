/*
 * Holds UI-wide flags, here whether scanned barcodes may add products.
 */
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Services;

public class ApplicationState : IApplicationState
{
    public bool CanAddProductFromScannedBarCode { get; set; } = true;
}
