/*
 * Transaction type codes kept as strings, since some contain letters and leading zeros and
 * Reversal has only one character.
 */
namespace zaltelin.Payments.PolCard.Enums
{
    public static class PolCardTxTypes
    {
        public const string Sale = "00";
        public const string SaleWithCashback = "09";
        public const string Preauthorization = "1S";
        public const string Completion = "1T";
        public const string Refund = "20";
        public const string Reversal = "V";
        public const string CardVerification = "06";
        public const string CloseDay = "72";
    }
}
