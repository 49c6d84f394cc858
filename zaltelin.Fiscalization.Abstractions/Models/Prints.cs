/*
 * Plain data classes that carry what a printout needs: a cash deposit or withdrawal slip, a gift
 * card, a card payment confirmation, a return document with its items, payment terminal
 * transaction details and a terminal daily report. None of them holds logic. Every value,
 * including totals and per-item values, is stored as the caller sets it and is never derived here.
 * Card expiry dates use YearMonth, which keeps only a year and a month. Reference-type members
 * have no initializers, so strings, lists and YearMonth values stay null until they are assigned.
 */
using zaltelin.Fiscalization.Abstractions.Enums;

namespace zaltelin.Fiscalization.Abstractions.Models
{
    /// <summary>Pokwitowanie wpłaty/wypłaty gotówki.</summary>
    public class Payment
    {
        /// <summary>
        /// Only two kinds exist, so a slip is either a deposit or a withdrawal. PaymentValue has no
        /// sign rule of its own in this class.
        /// </summary>
        public enum PaymentType { Payment, Withdrawal }

        public PaymentType Type { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public decimal PaymentValue { get; set; }
    }

    public class GiftCard
    {
        public string CardNumber { get; set; }
        public decimal Value { get; set; }
    }

    public class CardConfirmation
    {
        public ConfirmationType Type { get; set; }
        public DateTime Date { get; set; }
        public YearMonth CardExpirationDate { get; set; }
        public string CashRegisterNumber { get; set; }
        public string CashierNumber { get; set; }
        public string TID { get; set; }
        public string MID { get; set; }
        public string TransactionNumber { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public decimal PaymentAmount { get; set; }
        public string PaymentTitle { get; set; }
        public string AuhtorizationCode { get; set; }
        public string AIDCode { get; set; }
    }

    public class ReturnPrintModel
    {
        /// <summary>
        /// Only Cash and Card are available, so a refund in any other form cannot be expressed by
        /// this model.
        /// </summary>
        public enum ReturnPaymentMethod { Cash, Card }

        /// <summary>
        /// Value is stored alongside Quantity and Price and is not computed from them, so nothing
        /// here keeps the three consistent.
        /// </summary>
        public class ReturnPrintItem
        {
            public string Code { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Value { get; set; }
        }

        public string ContractorName { get; set; }
        public string ContractorNip { get; set; }
        public string ContractorAddress { get; set; }
        public string FiscalReceiptNumber { get; set; }
        public string ErpDocumentNumber { get; set; }
        public string ReturnReason { get; set; }
        public ReturnPaymentMethod ReturnMethod { get; set; }
        /// <summary>
        /// Nullable, so a return can be described without a known sale date.
        /// </summary>
        public DateTime? SaleDate { get; set; }
        /// <summary>
        /// Starts as null, unlike Receipt.Lines, so a list must be assigned before items are added.
        /// </summary>
        public List<ReturnPrintItem> Items { get; set; }
    }

    /// <summary>
    /// Declares no members, so an instance carries no data beyond its type.
    /// </summary>
    public class TerminalReturnPrintModel
    {
    }

    /// <summary>Dane transakcji terminala płatniczego do wydruku potwierdzenia.</summary>
    public class TerminalPaymentDetails
    {
        public TerminalType TerminalType { get; set; }
        public TransactionResult TransactionResult { get; set; }
        public AuthorizationMethod AuthorizationMethod { get; set; }
        public AuthorizationType AuthorizationType { get; set; }
        public CardReaderType CardReaderType { get; set; }
        /// <summary>
        /// Kept as a separate text form next to the CardReaderType enum. Nothing here ties the two
        /// together.
        /// </summary>
        public string CardReaderTypeString { get; set; }
        public bool IsRefund { get; set; }
        public string TerminalId { get; set; }
        public string PTID { get; set; }
        public string Mid { get; set; }
        public string MaskedCardNumber { get; set; }
        public YearMonth CardExpiryDate { get; set; }
        public string CardBrandName { get; set; }
        public string PanSeq { get; set; }
        public string PreferredName { get; set; }
        public string AuthorizationCode { get; set; }
        public string AuthorizationMessageNumber { get; set; }
        public string TransactionReferenceNumber { get; set; }
        public int PrintingIndicator { get; set; }
        public string BlikEnteredCode { get; set; }
        public string BlikReferenceCode { get; set; }
        public string OperatorName { get; set; }
        public string EmvApplicationId { get; set; }
        public string EmvTransactionCryptogram { get; set; }
        public int EmvCardTransactionCounter { get; set; }
        public string TVR { get; set; }
        public string TSI { get; set; }
        public string TransactionTitle { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// ValuePLN and Value are separate amounts. Neither is derived from the other or from
        /// CurrencyRate in this class.
        /// </summary>
        public decimal ValuePLN { get; set; }
        public decimal Value { get; set; }
        public string TransactionCurrency { get; set; }
        public string TerminalCurrency { get; set; }
        /// <summary>
        /// Nullable, unlike the other amounts, so a missing rate can be told apart from zero.
        /// CurrencyRateString is an independent text form.
        /// </summary>
        public decimal? CurrencyRate { get; set; }
        public string CurrencyRateString { get; set; }
        public string DccText { get; set; }
        public string AdditionalDccText { get; set; }
        public int DccCurrencyPrecision { get; set; }
        public decimal CashbackCashValue { get; set; }
        public decimal CardOfflineBalance { get; set; }
        /// <summary>
        /// The date and the time of day are held in separate members, so a full timestamp needs
        /// TransactionDate together with TransactionTime.
        /// </summary>
        public DateTime TransactionDate { get; set; }
        public TimeSpan TransactionTime { get; set; }
    }

    /// <summary>Dane raportu dobowego (zamknięcia dnia) terminala.</summary>
    public class TerminalDailyRaportData
    {
        /// <summary>
        /// Transaction numbers are kept as strings, so no numeric ordering or arithmetic applies to
        /// them.
        /// </summary>
        public string NumberOfFirstTransaction { get; set; }
        public string NumberOfLastTransaction { get; set; }
        public string SummaryText { get; set; }
        /// <summary>
        /// From here on, each report category comes as a Text, Quantity and Value triple: sales,
        /// refunds and completions, the voids of each, the total, and the pre-authorization groups.
        /// </summary>
        public string SalesText { get; set; }
        public int SalesQuantity { get; set; }
        public decimal SalesValue { get; set; }
        public string SalesVoidsText { get; set; }
        public int SalesVoidsQuantity { get; set; }
        public decimal SalesVoidsValue { get; set; }
        public string RefundsText { get; set; }
        public int RefundsQuantity { get; set; }
        public decimal RefundsValue { get; set; }
        public string RefundsVoidsText { get; set; }
        public int RefundsVoidsQuantity { get; set; }
        public decimal RefundsVoidsValue { get; set; }
        public string CompletionsText { get; set; }
        public int CompletionsQuantity { get; set; }
        public decimal CompletionsValue { get; set; }
        public string CompletionsVoidsText { get; set; }
        public int CompletionsVoidsQuantity { get; set; }
        public decimal CompletionsVoidsValue { get; set; }
        /// <summary>
        /// TotalQuantity and TotalValue are stored as given. This class never sums the other
        /// categories into them.
        /// </summary>
        public string TotalText { get; set; }
        public int TotalQuantity { get; set; }
        public decimal TotalValue { get; set; }
        public string PreAuthText { get; set; }
        public int PreAuthQuantity { get; set; }
        public decimal PreAuthValue { get; set; }
        public string IncPreAuthText { get; set; }
        public int IncPreAuthQuantity { get; set; }
        public decimal IncPreAuthValue { get; set; }
        public string PreAuthVoidText { get; set; }
        public int PreAuthVoidQuantity { get; set; }
        public decimal PreAuthVoidValue { get; set; }
    }
}
