/*
 * Two character widths; unlike the heights, there is no half option.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenCharacterWidthType
{
    SingleWidth,
    DoubleWidth
}
