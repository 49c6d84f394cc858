/*
 * Card entry method, each value a one-character code, with '?' for unknown.
 */
namespace zaltelin.Payments.eService.Enums
{
    public enum CardReaderType
    {
        Contactless = 'B',
        Manual = 'M',
        Magstripe = 'C',
        ICC = 'P',
        Unknown = '?',
    }
}
