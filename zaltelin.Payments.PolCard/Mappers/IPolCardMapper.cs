using System;
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Models;
using zaltelin.Payments.PolCard.Models;

namespace zaltelin.Payments.PolCard.Mappers
{
    /// <summary>
    /// Converts pipe-delimited terminal frames into SDK models and status codes. PolCardMapper is
    /// the implementation shown.
    /// </summary>
    public interface IPolCardMapper
    {
        /// <summary>
        /// Expects the raw frame including the empty leading field, so the result code sits at
        /// index 4.
        /// </summary>
        PolCardTerminalData MapToTerminalData(string rawResponse);
        
        /// <summary>
        /// Tłumaczy komunikat POS z protokołu PolCard na język polski.
        /// </summary>
        string TranslateMessage(string originalText);

        /// <summary>
        /// Mapuje komunikat POS z protokołu PolCard na status płatności.
        /// </summary>
        TransactionIntermediateStatus MapMessageToStatus(string messageId, string text, string keyboardOption = "0");

        /// <summary>
        /// Mapuje surowy komunikat TCP na ustrukturyzowany komunikat statusowy SDK.
        /// </summary>
        TransactionIntermediateStatusMessage MapDisplayMessage(string rawResponse);
        
        /// <summary>
        /// Parsuje blok TLV (Type-Length-Value) z wiadomości protokołu PolCard.
        /// </summary>
        void ParseTlvBlock(string tlvHex, PolCardTerminalData data);
    }
}
