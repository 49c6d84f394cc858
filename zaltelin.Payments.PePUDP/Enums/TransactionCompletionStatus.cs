/*
 * Outcome codes for a finished transaction, held as int. NotFinished is -1, so it cannot clash
 * with any code the other members use. The codes run from 0 to 98 with gaps, so an unknown code
 * maps to no named member.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum TransactionCompletionStatus : int
    {
        NotFinished = -1,
        CompletedCorectly = 0,
        RejectedByHost = 1,
        Rejected = 2,
        TransactionTypeCashback = 3,
        CardDetailsTransferred = 4,
        DayCloseRaport = 5,
        WrongPin = 6,
        AlreadyVoided = 20,
        CashierNotLoggedIn = 30,
        TransactionVoidedOffline = 80,
        TransactionVoid = 81,
        NoTransactionVoided = 82,
        InvalidAmount = 83,
        InvalidTransactionType = 94,
        MissingCancelNumber = 95,
        IncorrectTransactionAmount = 96,
        IncorrectTransactionType = 97,
        IncorrectMessageFormat = 98
    }
}
