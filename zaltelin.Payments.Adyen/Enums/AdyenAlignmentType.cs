/*
 * Names four text alignment options, with Left as the default zero value.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenAlignmentType
{
    Left,
    Right,
    Centred,
    Justified
}
