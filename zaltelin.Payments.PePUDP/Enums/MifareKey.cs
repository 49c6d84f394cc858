/*
 * Key type for a card sector read: KeyA is 0 and KeyB is 1.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum MifareKey : int
    {
        KeyA = 0,
        KeyB = 1
    }
}
