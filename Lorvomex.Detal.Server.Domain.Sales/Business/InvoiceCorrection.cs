/*
 * Immutable correction of an earlier sales document, which it refers to by id and number, with a
 * stated cause.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Sales.Business;

/// <summary>
/// Unlike Invoice, it carries a document character, an operation date and corrected positions;
/// payment settings default to null.
/// </summary>
public record InvoiceCorrection(
    Guid Guid,
    int UserId,
    int CorrectedDocumentId,
    string CorrectedDocumentNumber,
    string CorrectionCause,
    DateTime IssueDate,
    Subject Buyer,
    decimal ValueNet,
    decimal ValueVat,
    decimal ValueGross,
    LorvomexEnums.SalePriceType PriceType,
    LorvomexEnums.DocumentCharacter Character,
    IReadOnlyList<CorrectedPosition> Positions,
    DateTime OperationDate,
    SalePaymentSettings? PaymentSettings = null)
{}
