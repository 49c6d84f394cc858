/*
 * Names two token kinds, transaction and customer, with Transaction as the default.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenTokenRequestedType
{
    Transaction,
    Customer
}
