 /*
  * Transaction kinds coded 48 to 50, used by TransactionCompletion.TransactionType but not by the
  * int field in AdditionalData.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum TransactionType
    {
        Payment = 48,
        Refund = 49,
        Preauthorization = 50
    }
}
