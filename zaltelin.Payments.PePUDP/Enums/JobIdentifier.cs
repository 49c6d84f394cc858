/*
 * Application identifiers held as int. The values have gaps, so casting an arbitrary int can give
 * a value with no named member.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum JobIdentifier : int
    {
        TerminalManagmentModule = 0,
        PaymentApplication = 1,
        FleetApplication = 2,
        TopUpApplication = 4,
        LoyaltyApplication = 7,
        MyBillsApplication = 8,
        CouponsApplication = 9,
        GiftCardApplication = 10,
        AdditionalPaymentApplication = 22,
        DMTApplication = 30
    }
}
