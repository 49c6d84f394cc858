 /*
  * Operation kinds with explicit codes 82, 87 and 67, not in numeric order.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum OperationType
    {
        Receive = 82,
        Work = 87,
        Cash = 67
    }
}
