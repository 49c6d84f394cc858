/*
 * Outcome codes for a transaction; Approve is an alias of TransactionAccepted, so both names mean
 * 0.
 */
namespace zaltelin.Payments.eService.Enums
{
    public enum TransactionResult
    {
        TransactionAccepted = 0,
        Approve = TransactionAccepted,
        TransactionRefused = 1,
        NoConnection = 2,
        TransactionInterruptedByTheUser = 7,
        CardIsBlacklisted = 9,
    }
}
