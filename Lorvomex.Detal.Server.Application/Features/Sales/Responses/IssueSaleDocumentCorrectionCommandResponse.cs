/*
 * Result of issuing a correction: the source and correction document ids plus the refund value.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public record IssueSaleDocumentCorrectionCommandResponse(
    int SaleDocumentId,
    int CorrectionSaleDocumentId,
    decimal RefundValue);
