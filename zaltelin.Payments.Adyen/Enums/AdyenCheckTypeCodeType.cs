/*
 * Tells a personal check from a company check, using two members.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenCheckTypeCodeType
{
    Personal,
    Company
}
