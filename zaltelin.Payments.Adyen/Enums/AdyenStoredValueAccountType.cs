/*
 * Names stored-value account kinds: gift card, phone card or other.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenStoredValueAccountType
{
    GiftCard,
    PhoneCard,
    Other
}
