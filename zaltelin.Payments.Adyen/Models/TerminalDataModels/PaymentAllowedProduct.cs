/*
 * A product the card may be used for, given by label, code and EAN/UPC.
 */
namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class PaymentAllowedProduct
{
    public string ProductLabel;
    public string AdditionalProductInfo;
    public string ProductCode;
    public string EanUpc;
}
