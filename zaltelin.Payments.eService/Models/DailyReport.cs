/*
 * Mutable property bag for an end-of-day summary that implements IDailyReport. Each category has a
 * label text, an integer count and a decimal value. The categories are sales, refunds, completions
 * and pre-authorizations, each with its voids, plus incremental pre-authorizations and a total.
 * Nothing here validates or computes values, so each field holds exactly what the code filling it
 * assigned.
 */
using zaltelin.Payments.Abstractions.Interfaces;
using System.Security;

namespace zaltelin.Payments.eService.Models
{
    public class DailyReport : zaltelin.Payments.Abstractions.Interfaces.IDailyReport
    {
        /// <summary>
        /// The first and last transaction numbers are kept as strings, so no numeric parsing or
        /// range check happens here.
        /// </summary>
        public string NumberOfFirstTransaction { get; set; }
        public string NumberOfLastTransaction { get; set; }
        public string SummaryText { get; set; }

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
        /// TotalQuantity and TotalValue are set independently; nothing in this class sums the
        /// category counts or values into them.
        /// </summary>
        public string TotalText { get; set; }
        public int TotalQuantity { get; set; }
        public decimal TotalValue { get; set; }

        /// <summary>
        /// Pre-authorization group, with incremental and void variants; each uses the same text,
        /// count and value triple as the other categories.
        /// </summary>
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
