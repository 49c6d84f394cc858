 /*
  * Cardholder authorization kinds; codes run 48 to 49, then 65 to 69.
  */
 namespace zaltelin.Payments.PePUDP.Enums
{
    public enum CardholderAuthorization
    {
        Required = 48,
        NotApplicable = 49,
        NFC0 = 65,
        NFC1 = 66,
        BLIK = 67,
        BLIKNoEffort = 68,
        NFC2 = 69
    }
}
