/*
 * Holds one transaction record of a terminal report as settable properties. ToString lists every
 * property as name and value for logging.
 */
using zaltelin.Payments.PePUDP.Enums;

namespace zaltelin.Payments.PePUDP.Models
{
    /// <summary>
    /// This class does no validation: the range notes on the properties are not enforced, and
    /// nothing here parses or fills the values.
    /// </summary>
    public class RaportData
    {
        //  Z zakresu 0-9
        public TransactionType TransactionType { get; set; }
        //  Z zakresu 0-999999
        public int STANNumber { get; set; }
        //  numeric string
        public string AuthorizationCode { get; set; }
        //  0-999999,99 PLN
        public decimal TransactionAmount { get; set; }
        //  Z zakresu 0-9999
        public int OperatorCode { get; set; }
        //  Format RRRRMMDDGGmmss
        public System.DateTime TenasactionDate { get; set; }
        //   [XXXXXXXXXXXX1234]
        public string MaskedCardNumber { get; set; }
        //  0-9999999999 PLN
        public decimal AdditionalTransactionAmount { get; set; }
        //  0-5
        public CardAtuthorization CardAtuthorization { get; set; }
        //  0-5, 2, 6-8
        public CardTypeUsed CardTypeUsed { get; set; }
        //  0 – 5
        public CardholderAuthorization CardholderAuthorization { get; set; }
        //  1-4
        public TransactionProcessingMode TransactionProcessingMode { get; set; }
        public string CardName { get; set; }
        //  10 max
        public string MID { get; set; }
        //  w 0.01 waluty obcej
        public decimal ForeignCurrencyAmount { get; set; }
        //  Precyzja kursu wymiany waluty
        public int DotPrecision { get; set; }
        public string CurrencySign { get; set; }
        //  0 - 999999999
        public decimal CurrencExchangeRate { get; set; }
        /// <summary>
        /// Unlike the other currency amounts, which are decimal, this one is held as text.
        /// </summary>
        public string CurencyExchangeFee { get; set; }
        //  Format RRRRMMDD
        public System.DateTime CurencyExchangeDate { get; set; }
        public decimal FullAmountPartialPayment { get; set; }
        public string InstallmentTag { get; set; }
        //  128 bytes,
        public string DetailledPOSInformation { get; set; }

        /// <summary>
        /// Joins every property in declaration order as "Name value" pairs separated by commas. A
        /// null string prints as empty text. An enum prints its member name, or its number when the
        /// value is undefined. Dates and decimals use the current culture, so the output differs
        /// between locales.
        /// </summary>
        public override string ToString()
        {
            return "TransactionType " + TransactionType +
            ", STANNumber " + STANNumber +
            ", AuthorizationCode " + AuthorizationCode +
            ", TransactionAmount " + TransactionAmount +
            ", OperatorCode " + OperatorCode +
            ", TenasactionDate " + TenasactionDate +
            ", MaskedCardNumber " + MaskedCardNumber +
            ", AdditionalTransactionAmount " + AdditionalTransactionAmount +
            ", CardAtuthorization " + CardAtuthorization +
            ", CardTypeUsed " + CardTypeUsed +
            ", CardholderAuthorization " + CardholderAuthorization +
            ", TransactionProcessingMode " + TransactionProcessingMode +
            ", CardName " + CardName +
            ", MID " + MID +
            ", ForeignCurrencyAmount " + ForeignCurrencyAmount +
            ", DotPrecision " + DotPrecision +
            ", CurrencySign " + CurrencySign +
            ", CurrencExchangeRate " + CurrencExchangeRate +
            ", CurencyExchangeFee " + CurencyExchangeFee +
            ", CurencyExchangeDate " + CurencyExchangeDate +
            ", FullAmountPartialPayment " + FullAmountPartialPayment +
            ", InstallmentTag " + InstallmentTag +
            ", DetailledPOSInformation " + DetailledPOSInformation;
        }
    }
}
