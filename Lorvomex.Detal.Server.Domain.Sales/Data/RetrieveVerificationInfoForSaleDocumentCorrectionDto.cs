/*
 * Verification data for correcting a sale document, paired for the sale document and its warehouse
 * document: buffer state, existing correction, and nullable correction type and serie ids.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Data;

public class RetrieveVerificationInfoForSaleDocumentCorrectionDto
{
    public bool IsSaleDocumentBuffer { get; set; }

    public bool SaleDocumentHasCorrection { get; set; }

    public int? SaleDocumentCorrectionTypeId { get; set; }

    public int? SaleDocumentCorrectionSerieId { get; set; }

    public bool IsWarehouseDocumentBuffer { get; set; }

    public bool WarehouseDocumentHasCorrection { get; set; }

    public int? WarehouseCorrectionTypeId { get; set; }

    public int? WarehouseCorrectionSerieId { get; set; }
}
