/*
 * Card authorization codes, stored as int; the values skip 2 to 4.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum CardAtuthorization : int
    {
        NoAuthorization = 0,
        PIN = 1,
        Sign = 5
    }
}
