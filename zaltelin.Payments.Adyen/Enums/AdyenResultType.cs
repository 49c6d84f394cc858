/*
 * Reports an outcome as success, failure or partial; an unset value reads as Success.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenResultType
{
    Success,
    Failure,
    Partial
}
