/*
 * Send state of a sale document, stored as int, with three values and three Status-prefixed
 * aliases.
 */
namespace Lorvomex.Detal.Common.Application.Features.Receipts
{
    public enum SaleDocumentSendState
    {
        Queued = 0,
        Sent = 1,
        Error = 2,

        /// <summary>
        /// The aliases reuse the same numbers, so StatusSend == Sent is true, and a switch cannot
        /// list an alias and its target as separate cases.
        /// </summary>
        StatusQueued = Queued,
        StatusSend = Sent,
        StatusError = Error,
    }
}
