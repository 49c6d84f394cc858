/*
 * Dialog outcome codes; ForeignCurrencySuccess has no explicit value, so it takes 2.
 */
namespace zaltelin.Payments.PePUDP.Enums
{
    public enum DialogType : int
    {
        DialogCanceled = 0,
        ForeignCurrencyCanceled = 1,
        ForeignCurrencySuccess
    }
}
