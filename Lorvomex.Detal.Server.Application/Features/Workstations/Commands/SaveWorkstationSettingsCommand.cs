/*
 * Carries, as an immutable MediatR request answered with an IResult, the settings to store for one
 * workstation: warehouse, optional sale price type, receipt and invoice documents, cash, card,
 * gift card and additional payments, and feature flags. Nested records group the values for each
 * document and payment setup.
 */
using System.Collections.Generic;
using MediatR;

using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Commands;

/// <summary>
/// StandaloneWarehouseDocumentSettings is the only parameter with a default, so callers may leave
/// it out and it then arrives as null.
/// </summary>
public record SaveWorkstationSettingsCommand(
        int WorkstationId,
        int WarehouseId,
        LorvomexEnums.SalePriceType? SalePriceTypeId,
        SaveWorkstationSettingsCommand.DocumentSettings ReceiptDocumentSettings,
        SaveWorkstationSettingsCommand.DocumentSettings InvoiceDocumentSettings,
        SaveWorkstationSettingsCommand.PaymentMethodSettings CashPaymentSettings,
        SaveWorkstationSettingsCommand.PaymentMethodSettings CardPaymentSettings,
        SaveWorkstationSettingsCommand.GiftCardSettings GiftCardsSettings,
        IReadOnlyList<SaveWorkstationSettingsCommand.PaymentMethodSettings> AdditionalPaymentSettings,
        bool isAdditionalPaymentEnabled,
        bool isGiftCardsEnabled,
        bool IssueWarehouseDocumentEnable,
        SaveWorkstationSettingsCommand.WarehouseDocumentSettings StandaloneWarehouseDocumentSettings = null
    ) : IRequest<IResult>
{
    /// <summary>
    /// All eight identifiers are non-nullable ints, unlike the nullable ones in the sibling
    /// records.
    /// </summary>
    public record DocumentSettings(
        int DocumentTypeId,
        int DocumentSerieId,
        int DepartmentId,
        int PaymentRegistryId,
        int PaymentFormId,
        int KindId,
        int CatalogId,
        int MarkerId
    );

    /// <summary>
    /// PaymentFormId alone may be omitted and then defaults to null.
    /// </summary>
    public record PaymentMethodSettings(
        int? AdditionalPaymentMethodId,
        int? PaymentDocumentTypeId,
        int? PaymentDocumentSerieId,
        int? WithdrawalDocumentTypeId,
        int? WithdrawalDocumentSerieId,
        int? RegistryId,
        int? PaymentFormId = null
    );

    /// <summary>
    /// Differs from PaymentMethodSettings by holding department and warehouse document fields
    /// instead of the additional method and withdrawal ones.
    /// </summary>
    public record GiftCardSettings(
        int? DepartmentId,
        int? PaymentDocumentTypeId,
        int? PaymentDocumentSerieId,
        int? WarehouseDocumentTypeId,
        int? WarehouseDocumentSerieId,
        int? RegistryId,
        int? PaymentFormId = null
    );

    public record WarehouseDocumentSettings(
        int? DocumentTypeId,
        int? DocumentSerieId,
        int? DepartmentId,
        int? KindId,
        int? CatalogId,
        int? MarkerId
    );
}
