/*
 * Lists error conditions, from Aborted and Busy through UnreachableHost to WrongPIN, with Aborted
 * as the default zero value.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenErrorConditionType
{
    Aborted,
    Busy,
    Cancel,
    DeviceOut,
    InsertedCard,
    InProgress,
    LoggedOut,
    MessageFormat,
    NotAllowed,
    NotFound,
    PaymentRestriction,
    Refusal,
    UnavailableDevice,
    UnavailableService,
    InvalidCard,
    UnreachableHost,
    WrongPIN
}
