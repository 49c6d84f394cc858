/*
 * Models one transaction result. TransactionData holds type, result and number, and points to
 * optional TransactionDataDetails with card, authorization, EMV, currency conversion and BLIK
 * fields. YearMonth stores the card expiry. Both classes override ToString for one-line summaries,
 * and the outer one embeds the details in brackets only when present. Every member is a plain
 * settable property without validation.
 */
using zaltelin.Payments.eService.Enums;
using System;
using System.Security;

namespace zaltelin.Payments.eService.Models
{
    public class TransactionData
    {
        public TransactionType TransactionType { get; set; }
        public TransactionResult TransactionResult { get; set; }
        public string TransactionNumber { get; set; }
        public TransactionDataDetails Details { get; set; }

        public override string ToString()
        {
            var toReturn = $"TransactionType {TransactionType}" +
                $", TransactionResult {TransactionResult}" +
                $", TransactionNumber {TransactionNumber}";

            if (Details != null)
            {
                // Details are printed under the label AdditionaTransactionData.
                toReturn += $", AdditionaTransactionData [{Details}]";
            }

            return toReturn;
        }
    }

    public class TransactionDataDetails
    {
        /// <summary>
        /// Defaults to "eService"; every other property starts at its type's default until
        /// assigned.
        /// </summary>
        public string OperatorName { get; set; } = "eService";
        public string AuthorizationCode { get; set; }
        public string ErrorMessage { get; set; }
        public string Mid { get; set; }
        public string MaskedCardNumber { get; set; }
        /// <summary>
        /// Date and time of day are held in separate properties, and nothing here combines them.
        /// </summary>
        public DateTime TransactionDate { get; set; }
        public TimeSpan TransactionTime { get; set; }
        public string CardBrandName { get; set; }
        public CardReaderType CardReaderType { get; set; }
        public string TerminalId { get; set; }
        public string AuthorizationMessageNumber { get; set; }
        public AuthorizationType AuthorizationType { get; set; }
        /// <summary>
        /// Two amounts are kept, ValuePLN and Value; nothing in this class links them through
        /// CurrencyRate.
        /// </summary>
        public decimal ValuePLN { get; set; }
        public AuthorizationMethod AuthorizationMethod { get; set; }
        public int EmvCardTransactionCounter { get; set; }
        public string EmvTransactionCryptogram { get; set; }
        public string EmvApplicationId { get; set; }
        public string TVR { get; set; }
        public string TSI { get; set; }
        public string TransactionTitle { get; set; }
        public int PrintingIndicator { get; set; }
        public string TransactionCurrency { get; set; }
        public string TerminalCurrency { get; set; }
        public decimal Value { get; set; }
        public decimal CurrencyRate { get; set; }
        public string DccText { get; set; }
        public string AdditionalDccText { get; set; }
        public decimal CashbackCashValue { get; set; }
        public decimal CardOfflineBalance { get; set; }
        public int DccCurrencyPrecision { get; set; }
        public string BlikReferenceCode { get; set; }
        public string BlikEnteredCode { get; set; }
        /// <summary>
        /// Nullable, so a missing expiry stays distinct from default(YearMonth), which has Year 0
        /// and Month 0.
        /// </summary>
        public YearMonth? CardExpiryDate { get; set; }
        /// <summary>
        /// Prints every detail except OperatorName and CardExpiryDate; enums print by name, and
        /// decimals and dates use the current culture's formatting.
        /// </summary>
        public override string ToString()
        {
            return
                $"AuthorizationCode {AuthorizationCode}" +
                $", ErrorMessage {ErrorMessage}" +
                $", Mid {Mid}" +
                $", MaskedCardNumber {MaskedCardNumber}" +
                $", TransactionDate {TransactionDate}" +
                $", TransactionTime {TransactionTime}" +
                $", CardBrandName {CardBrandName}" +
                $", CardReaderType {CardReaderType}" +
                $", TerminalId {TerminalId}" +
                $", AuthorizationMessageNumber {AuthorizationMessageNumber}" +
                $", AuthorizationType {AuthorizationType}" +
                $", ValuePLN {ValuePLN}" +
                $", AuthorizationMethod {AuthorizationMethod}" +
                $", EmvCardTransactionCounter {EmvCardTransactionCounter}" +
                $", EmvTransactionCryptogram {EmvTransactionCryptogram}" +
                $", EmvApplicationId {EmvApplicationId}" +
                $", TVR {TVR}" +
                $", TSI {TSI}" +
                $", TransactionTitle {TransactionTitle}" +
                $", PrintingIndicator {PrintingIndicator}" +
                $", TransactionCurrency {TransactionCurrency}" +
                $", TerminalCurrency {TerminalCurrency}" +
                $", Value {Value}" +
                $", CurrencyRate {CurrencyRate}" +
                $", DCCText {DccText}" +
                $", AdditionalDCCText {AdditionalDccText}" +
                $", CashbackCashValue {CashbackCashValue}" +
                $", CardOfflineBalance {CardOfflineBalance}" +
                $", DccCurrencyPrecision {DccCurrencyPrecision}" +
                $", BlikReferenceCode {BlikReferenceCode}" +
                $", BlikEnteredCode {BlikEnteredCode}";
        }
    }
    /// <summary>
    /// Value type pairing a year and a month, with no range checks, so any integers such as month
    /// 13 are stored as given.
    /// </summary>
    public struct YearMonth
    {

        public YearMonth(int year, int month)
        {
            Year = year;
            Month = month;
        }
        /// <summary>
        /// Setters are public, but because this is a struct, changing a copy read from
        /// CardExpiryDate leaves the stored value unchanged.
        /// </summary>
        public int Year { get; set; }
        public int Month { get; set; }
    }
}
