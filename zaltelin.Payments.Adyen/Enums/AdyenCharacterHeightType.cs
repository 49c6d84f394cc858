/*
 * Names three character heights: single, double and half height.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenCharacterHeightType
{
    SingleHeight,
    DoubleHeight,
    HalfHeight
}
