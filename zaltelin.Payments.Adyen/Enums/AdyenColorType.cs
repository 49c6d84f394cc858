/*
 * Names eight colors, with White as the default zero value.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenColorType
{
    White,
    Black,
    Red,
    Green,
    Blue,
    Yellow,
    Magenta,
    Cyan
}
