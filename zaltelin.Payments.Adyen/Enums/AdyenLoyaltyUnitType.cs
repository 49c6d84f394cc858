/*
 * Measures loyalty amounts either in points or in monetary units.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenLoyaltyUnitType
{
    Point,
    Monetary
}
