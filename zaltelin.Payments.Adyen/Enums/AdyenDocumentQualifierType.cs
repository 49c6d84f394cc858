/*
 * Names six document kinds, such as sale, cashier and customer receipts.
 */
namespace zaltelin.Payments.Adyen.Enums;

public enum AdyenDocumentQualifierType
{
    SaleReceipt,
    CashierReceipt,
    CustomerReceipt,
    Document,
    Voucher,
    Journal
}
