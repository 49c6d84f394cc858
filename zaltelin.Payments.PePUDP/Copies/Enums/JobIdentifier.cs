 /*
  * Request and response codes 48 and 49; an unset value, 0, matches neither.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum JobIdentifier
    {
        Request = 48,
        Response = 49
    }
}
