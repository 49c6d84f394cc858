 /*
  * Two card kinds with explicit codes 48 and 49; zero matches neither.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum CardTypeUsed
    {
        Charge = 48,
        Credit = 49
    }
}
