/*
 * Immutable reply describing correction state for a sale document and its warehouse document. For
 * each it gives a buffer flag, whether a correction exists, and nullable correction type and Serie
 * ids.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public record RetrieveVerificationInfoForSaleDocumentCorrectionQueryResponse(
        bool IsSaleDocumentBuffer,
        bool SaleDocumentHasCorrection,
        int? SaleDocumentCorrectionTypeId,
        int? SaleDocumentCorrectionSerieId,
        bool IsWarehouseDocumentBuffer,
        bool WarehouseDocumentHasCorrection,
        int? WarehouseCorrectionTypeId,
        int? WarehouseCorrectionSerieId);
