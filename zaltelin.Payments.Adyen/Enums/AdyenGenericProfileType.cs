/*
 * Names three profile levels, valued 0, 1 and 2 in declared order.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenGenericProfileType
{
    Basic,
    Standard,
    Extended
}
