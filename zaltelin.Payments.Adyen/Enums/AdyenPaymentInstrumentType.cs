/*
 * Names five payment instrument kinds, from cards and checks to cash.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenPaymentInstrumentType
{
    Card,
    Check,
    Mobile,
    StoredValue,
    Cash
}
