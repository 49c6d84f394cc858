/*
 * Cashier's currency choice as int, with 0 meaning the dialog was canceled.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum CashierChoice : int
    {
        DialogCanceled = 0,
        PaymentInPLN = 1,
        PaymentInEUR = 2
    }
}
