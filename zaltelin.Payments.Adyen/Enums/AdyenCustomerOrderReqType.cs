/*
 * Filters customer orders by state: open, closed, or both together.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenCustomerOrderReqType
{
    Open,
    Closed,
    Both
}
