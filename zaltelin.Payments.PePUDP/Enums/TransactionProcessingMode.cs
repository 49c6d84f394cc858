/*
 * Transaction processing modes held as int: 1, 3 and 4.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum TransactionProcessingMode : int
    {
        Connection = 1,
        Connectionless = 3,
        VoiceAuthorization = 4
    }
}
