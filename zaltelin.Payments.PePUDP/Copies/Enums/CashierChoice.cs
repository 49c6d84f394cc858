 /*
  * Cashier answers to a dialog, with codes 48 to 51 plus 65.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum CashierChoice
    {
        Ok = 48,
        Discarded = 49,
        TransactionSuspended = 50,
        ErrorInOriginalTransaction = 51,
        Pagination = 65
    }
}
