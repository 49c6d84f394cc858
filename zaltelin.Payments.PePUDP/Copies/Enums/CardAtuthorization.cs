 /*
  * Card authorization kinds, each fixed to an explicit code from 48 to 51.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum CardAtuthorization
    {
        RequestedOnline = 48,
        AuthorizationProcessorOnline = 49,
        SecondaryAuthorizationProcessorOnline = 50,
        OfflineAuthorization = 51
    }
}
