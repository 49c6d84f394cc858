/*
 * Lists barcode symbologies, from EAN and UPC codes to PDF417 and QR.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenBarcodeType
{
    EAN8,
    EAN13,
    UPCA,
    Code25,
    Code128,
    PDF417,
    QRCode
}
