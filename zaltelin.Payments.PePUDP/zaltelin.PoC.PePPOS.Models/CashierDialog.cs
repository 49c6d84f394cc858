/*
 * Holds the content of one cashier dialog, its kind, identifier, time limit, amounts and
 * foreign-currency fields, and renders it as one line. PepTerminalData prints it in brackets when
 * set.
 */
using zaltelin.Payments.PePUDP.Enums;
using System;

namespace zaltelin.PoC.PePPOS.Models
{
    public class CashierDialog
    {

        public DialogType DialogType
        { get; set; }

        public string DialogId
        { get; set; }

        /// <summary>
        /// A TimeSpan prints in its constant format, so thirty seconds appears as 00:00:30.
        /// </summary>
        public TimeSpan TimeOut
        { get; set; }

        public decimal TransactionAmount
        { get; set; }

        public DateTime TransactionData
        { get; set; }

        public decimal ForeignCurencyAmount
        { get; set; }

        /// <summary>
        /// Stored only; ToString prints amounts as held and never applies this precision to them.
        /// </summary>
        public int DotPrecision
        { get; set; }

        public string CurencySign
        { get; set; }

        public decimal CurencyExchangeRate
        { get; set; }

        public string CurencyExchangeFee
        { get; set; }

        public DateTime CurencyExchangeDate
        { get; set; }

        public decimal FullAmountPartialPayment
        { get; set; }

        /// <summary>
        /// String fields left null print as an empty value after their label; dates and decimals
        /// follow the current culture.
        /// </summary>
        public override string ToString()
        {
            return $"DialogType {this.DialogType}" +
                    ", DialogId " + DialogId +
                    $", TimeOut {this.TimeOut}" +
                    $", TransactionAmount {this.TransactionAmount}" +
                    $", TransactionData {this.TransactionData}" +
                    $", ForeignCurencyAmount {this.ForeignCurencyAmount}" +
                    $", DotPrecision {this.DotPrecision}" +
                    ", CurencySign " + CurencySign +
                    $", CurencyExchangeRate {this.CurencyExchangeRate}" +
                    ", CurencyExchangeFee " + CurencyExchangeFee +
                    $", CurencyExchangeDate {this.CurencyExchangeDate}" +
                    $", FullAmountPartialPayment {this.FullAmountPartialPayment}" 
                   ;
        }
    }
}
