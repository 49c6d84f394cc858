/*
 * Holds one receipt correction as an immutable positional record covering the corrected document,
 * the cause, the fiscal printer and receipt number, the buyer, the net, VAT and gross totals, and
 * the corrected positions. PaymentSettings is optional and defaults to null. Record equality
 * compares every member, and it checks Positions with the list's own Equals, not item by item.
 */
#nullable enable

using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Business;

/// <summary>
/// CorrectedDocumentNumber may be null while CorrectedDocumentId may not, and the top-level Nip is
/// non-nullable even though Buyer.Nip is nullable.
/// </summary>
public record ReceiptCorrection(Guid Guid,
                                int UserId,
                                int CorrectedDocumentId,
                                string? CorrectedDocumentNumber,
                                string CorrectionCause,
                                int ReceiptNumber,
                                string FiscalPrinterNumber,
                                DateTime IssueDate,
                                Subject Buyer,
                                string Nip,
                                string Pesel,
                                decimal ValueNet,
                                decimal ValueVat,
                                decimal ValueGross,
                                SalePriceType PriceType,
                                DocumentCharacter Character,
                                IReadOnlyList<CorrectedPosition> Positions,
                                DateTime OperationDate,
                                SalePaymentSettings? PaymentSettings = null);
