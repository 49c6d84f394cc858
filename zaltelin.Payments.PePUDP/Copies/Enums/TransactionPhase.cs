 /*
  * Transaction phases with consecutive codes 49 to 57; no member is 48 or 0, so
  * default(TransactionPhase) matches none and prints as 0.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum TransactionPhase
    {
        Authorization = 49,
        Reversal = 50,
        InformationAboutPreviousTransaction = 51,
        FullPaymentCashback = 52,
        TransactionCommit = 53,
        OfflineTransaction = 54,
        PreliminaryFullPaymentTransaction = 55,
        FullPaymentTransctionWithoutCashback = 56,
        RefundWithoutPreliminaryTransaction = 57
    }
}
