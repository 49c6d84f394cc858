 /*
  * Two dialog kinds whose codes, 67 and 66, run opposite to declaration order.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum DialogType
    {
        Confirmation = 67,
        ContactlessTransactionConfirmation = 66
    }
}
