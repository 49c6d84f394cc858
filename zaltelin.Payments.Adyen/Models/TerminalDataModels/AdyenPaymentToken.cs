/*
 * A payment token with its requested type and value. ExpiryDateTime is non-nullable, so check
 * ExpiryDateTimeSpecified before using it.
 */
using zaltelin.Payments.Adyen.Enums;

namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class AdyenPaymentToken
{
    public AdyenTokenRequestedType TokenRequestedType;
    public string TokenValue;
    public DateTime ExpiryDateTime;
    public bool? ExpiryDateTimeSpecified;
}
