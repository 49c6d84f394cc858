/*
 * Parse result of a terminal response. PolCardMapper fills the named properties from known TLV
 * tags and stores each parsed tag's value in Tags by its hex tag string.
 */
using System;
using System.Collections.Generic;
using zaltelin.Payments.Abstractions.Interfaces;

namespace zaltelin.Payments.PolCard.Models
{
    public class PolCardTerminalData : ITerminalData
    {
        /// <summary>
        /// Holds the whole raw message from MapToTerminalData, but the translated display text from
        /// MapDisplayMessage.
        /// </summary>
        public string RawResponse { get; set; }
        public string ResultCode { get; set; }
        public bool IsSuccess { get; set; }
        public string MerchantName { get; set; }
        public string MerchantAddress { get; set; }
        public string MID { get; set; }
        public string TID { get; set; }
        public string CardName { get; set; }
        public string MaskedPan { get; set; }
        public string ExpiryDate { get; set; }
        public string AuthCode { get; set; }
        public string TransactionId { get; set; }
        public string EcrTransactionId { get; set; }
        public string ExternalTransactionId { get; set; }
        /// <summary>
        /// Date part only, taken from tag 9A, and null when the tag is absent or invalid.
        /// </summary>
        public DateTime? TransactionDate { get; set; }
        public string Amount { get; set; }
        public override string ToString()
        {
            return RawResponse ?? "Brak danych";
        }

        public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();
    }
}
