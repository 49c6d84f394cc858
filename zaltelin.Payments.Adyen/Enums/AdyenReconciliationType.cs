/*
 * Names four reconciliation kinds, from sale-side to previous reconciliation.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenReconciliationType
{
    SaleReconciliation,
    AcquirerSynchronisation,
    AcquirerReconciliation,
    PreviousReconciliation
}
