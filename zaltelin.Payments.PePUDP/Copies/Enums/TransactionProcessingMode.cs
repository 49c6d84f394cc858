 /*
  * Processing modes coded 48, 49, then 65, 66; the gap holds no members.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{

    public enum TransactionProcessingMode
    {
        Contact = 48,
        Contactless = 49,
        BankCard = 65,
        MobileApp = 66

    }
}
