/*
 * Card details of a payment: protected or sensitive card data, allowed products, a token, customer
 * orders, brand, masked PAN, entry modes and country. The lists stay null until assigned.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class TerminalCardData
{
    public string ProtectedCardData;
    public PaymentSensitiveCardData SensitiveCardData;

    public List<string> AllowedProductCodes;
    public List<PaymentAllowedProduct> AllowedProducts;
    public AdyenPaymentToken PaymentToken;
    public List<AdyenCustomerOrder> CustomerOrders;
    public string PaymentBrand;
    public string MaskedPAN;
    public string PaymentAccountRef;
    public List<AdyenEntryModeType> EntryMode;
    public string CardCountryCode;
}
