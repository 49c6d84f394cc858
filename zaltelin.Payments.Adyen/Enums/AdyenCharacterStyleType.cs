/*
 * Names four character styles: normal, bold, italic and underlined.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenCharacterStyleType
{
    Normal,
    Bold,
    Italic,
    Underlined
}
