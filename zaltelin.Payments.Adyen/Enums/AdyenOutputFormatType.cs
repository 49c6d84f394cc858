/*
 * Names four output formats: message reference, plain text, XHTML and barcode.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenOutputFormatType
{
    MessageRef,
    Text,
    XHTML,
    BarCode
}
