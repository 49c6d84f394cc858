/*
 * Names identification support kinds: no card, loyalty, hybrid or linked card.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenIdentificationSupportType
{
    NoCard,
    LoyaltyCard,
    HybridCard,
    LinkedCard
}
