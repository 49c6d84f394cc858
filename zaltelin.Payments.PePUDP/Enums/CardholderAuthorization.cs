/*
 * Cardholder authorization codes held as int; the values skip 2.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum CardholderAuthorization : int
    {
        NoAuthorization = 0,
        ProcessorCard = 1,
        CardIssuer = 3,
        Seller = 4,
        Other = 5

    }
}
