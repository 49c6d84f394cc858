/*
 * Mutable data holder for workstation settings: a warehouse and a sale price type, then ids for
 * document types, series, departments, registries, payment forms and related records used by
 * receipts, invoices, cash, card and gift card operations, plus a list of per-method additional
 * payment settings. Every property has a public setter and starts unset, so the object is filled
 * field by field after construction.
 */
using System.Collections.Generic;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Responses;

public class RetrieveCurrentWorkStationSettingsQueryResponse
{
    /// <summary>
    /// Each scalar setting is nullable and stays null unless assigned, so readers must check for a
    /// value before using the id.
    /// </summary>
    public int? WarehouseId { get; set; }

    /// <summary>
    /// Typed as the SalePriceType enum from LorvomexEnums instead of an int id, unlike every other
    /// setting here.
    /// </summary>
    public SalePriceType? SalePriceTypeId { get; set; }

    public int? ReceiptDocumentTypeId { get; set; }

    public int? ReceiptDocumentSerieId { get; set; }

    public int? ReceiptDepartmentId { get; set; }

    public int? ReceiptPaymentRegistryId { get; set; }

    public int? ReceiptPaymentFormId { get; set; }

    public int? ReceiptKindId { get; set; }

    public int? ReceiptCatalogId { get; set; }

    public int? ReceiptMarkerId { get; set; }

    public int? InvoiceDocumentTypeId { get; set; }

    public int? InvoiceDocumentSerieId { get; set; }

    public int? InvoiceDepartmentId { get; set; }

    public int? InvoicePaymentRegistryId { get; set; }

    public int? InvoicePaymentFormId { get; set; }

    public int? InvoiceKindId { get; set; }

    public int? InvoiceCatalogId { get; set; }

    public int? InvoiceMarkerId { get; set; }

    public int? PaymentCashDocumentTypeId { get; set; }

    public int? PaymentCashDocumentSerieId { get; set; }

    public int? WithdrawalCashDocumentTypeId { get; set; }

    public int? WithdrawalCashDocumentSerieId { get; set; }

    public int? CashRegistryId { get; set; }

    public int? CashPaymentFormId { get; set; }

    public int? PaymentCardDocumentTypeId { get; set; }

    public int? PaymentCardDocumentSerieId { get; set; }

    public int? WithdrawalCardDocumentTypeId { get; set; }

    public int? WithdrawalCardDocumentSerieId { get; set; }

    public int? CardRegistryId { get; set; }

    public int? CardPaymentFormId { get; set; }

    public int? GiftCardRegistryId { get; set; }

    public int? GiftCardPaymentFormId { get; set; }

    public int? GiftCardPaymentDocumentTypeId { get; set; }

    public int? GiftCardPaymentDocumentSerieId { get; set; }

    public int? GiftCardWarehouseDocumentTypeId { get; set; }

    public int? GiftCardWarehouseDocumentSerieId { get; set; }

    public int? GiftCardWarehouseDocumentDepartmentId { get; set; }

    /// <summary>
    /// There is no initializer, so this list is null until it is set; check it before enumerating.
    /// </summary>
    public List<AdditionalPayment> AdditionalPaymentSettings { get; set; }

    /// <summary>
    /// One entry per additional payment method, pairing its payment and withdrawal document type
    /// and serie with a registry and a payment form, all nullable.
    /// </summary>
    public class AdditionalPayment
    {
        public int? AdditionalPaymentMethodId { get; set; }

        public int? PaymentDocumentTypeId { get; set; }

        public int? PaymentDocumentSerieId { get; set; }

        public int? WithdrawalDocumentTypeId { get; set; }

        public int? WithdrawalDocumentSerieId { get; set; }

        public int? RegistryId { get; set; }

        public int? PaymentFormId { get; set; }
    }
}
