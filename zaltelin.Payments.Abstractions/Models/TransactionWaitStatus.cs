/*
 * Mutable result holder with three independent flags, a message and terminal data; any flag
 * combination can be set.
 */
namespace zaltelin.Payments.Abstractions.Models
{
    public class TransactionWaitStatus
    {
        public bool Canceled { get; set; }
        public bool TransactionCompleted { get; set; }
        public bool TransactionCompletedCorectly { get; set; }
        public string Message { get; set; }
        public Interfaces.ITerminalData RawData { get; set; }
    }
}
