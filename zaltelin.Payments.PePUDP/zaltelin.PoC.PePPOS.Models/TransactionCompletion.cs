/*
 * Holds the outcome details of one completed card transaction: kind, STAN number, authorization
 * code, amounts, card and authorization modes, merchant and currency data, and identifiers.
 * PepTerminalData uses this type for both its completion and report fields and prints the
 * completion one in brackets.
 */
using zaltelin.Payments.PePUDP.Enums;
using System;

namespace zaltelin.PoC.PePPOS.Models
{
    public class TransactionCompletion
    {

        /// <summary>
        /// Enum-typed here, so it prints as a member name such as Refund, while AdditionalData
        /// keeps its TransactionType as a raw int.
        /// </summary>
        public TransactionType TransactionType
        { get; set; }

        public int STANNumber
        { get; set; }

        public string AuthorizationCode
        { get; set; }

        /// <summary>
        /// Decimal amounts carry no scaling here; DotPrecision is stored beside them but never
        /// applied, and printing follows the current culture.
        /// </summary>
        public decimal TransactionAmount
        { get; set; }

        public int OperatorCode
        { get; set; }

        public DateTime TenasactionDate
        { get; set; }

        public string MaskedCardNumber
        { get; set; }

        public decimal AdditionalTransactionAmount
        { get; set; }

        /// <summary>
        /// One of four enum fields whose members all have nonzero codes, so any left unset print as
        /// 0 in ToString.
        /// </summary>
        public CardAtuthorization CardAtuthorization
        { get; set; }

        public CardTypeUsed CardTypeUsed
        { get; set; }

        public CardholderAuthorization CardholderAuthorization
        { get; set; }

        public TransactionProcessingMode TransactionProcessingMode
        { get; set; }

        public string CardName
        { get; set; }

        public string MID
        { get; set; }

        public decimal ForeignCurrencyAmount
        { get; set; }

        public int DotPrecision
        { get; set; }

        public string CurrencySign
        { get; set; }

        public decimal CurrencExchangeRate
        { get; set; }

        public string CurencyExchangeFee
        { get; set; }

        public DateTime CurencyExchangeDate
        { get; set; }

        public decimal FullAmountPartialPayment
        { get; set; }

        public string InstallmentTag
        { get; set; }

        public string DetailledPOSInformation
        { get; set; }

        /// <summary>
        /// Kept as a string, so nothing checks that it holds a well-formed GUID.
        /// </summary>
        public string TransactionGUID
        { get; set; }


        /// <summary>
        /// Lists every property in declaration order; the label for TransactionGUID is written
        /// "TransactionGuid", so searches of the output should use that spelling. Null strings
        /// print as empty values.
        /// </summary>
        public override string ToString()
        {
            return    $"TransactionType {this.TransactionType}" +
                    $", STANNumber {this.STANNumber}" +
                    ", AuthorizationCode " + AuthorizationCode +
                    $", TransactionAmount {this.TransactionAmount}" +
                    $", OperatorCode {this.OperatorCode}" +
                    $", TenasactionDate {this.TenasactionDate}" +
                    ", MaskedCardNumber " + MaskedCardNumber +
                    $", AdditionalTransactionAmount {this.AdditionalTransactionAmount}" +
                    $", CardAtuthorization {this.CardAtuthorization}" +
                    $", CardTypeUsed {this.CardTypeUsed}" +
                    $", CardholderAuthorization {this.CardholderAuthorization}" +
                    $", TransactionProcessingMode {this.TransactionProcessingMode}" +
                    ", CardName " + CardName +
                    ", MID " + MID +
                    $", ForeignCurrencyAmount {this.ForeignCurrencyAmount}" +
                    $", DotPrecision {this.DotPrecision}" +
                    ", CurrencySign " + CurrencySign +
                    $", CurrencExchangeRate {this.CurrencExchangeRate}" +
                    ", CurencyExchangeFee " + CurencyExchangeFee +
                    $", CurencyExchangeDate {this.CurencyExchangeDate}" +
                    $", FullAmountPartialPayment {this.FullAmountPartialPayment}" +
                    ", InstallmentTag " + InstallmentTag +
                    ", DetailledPOSInformation " + DetailledPOSInformation +
                    ", TransactionGuid " + TransactionGUID;
        }

    }
}
