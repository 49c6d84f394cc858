/*
 * Pairs one TransactionIntermediateStatus with an ITerminalData object; both properties are
 * settable.
 */
namespace zaltelin.Payments.Abstractions.Models
{
    public class TransactionIntermediateStatusMessage
    {
        public Enums.TransactionIntermediateStatus Status { get; set; }
        public Interfaces.ITerminalData RawData { get; set; }
    }
}
