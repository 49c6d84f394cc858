/*
 * Transaction type codes held as int. PrepareContent writes the number as text, so Sell goes out
 * as "01" after padding.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum TransactionType : int
    {
        Sell = 1,
        Invalidation = 2,
        Return = 3,
        Preauthorization = 5,
        CompletionPreuthorization = 6,
        CashPaymentSale = 8,
        CardDataRead = 60,
        CurrentDayReport = 70,
        TransactionReport = 71,
        CloseDay = 72,
        LastTransactionReport = 73
    }
}
