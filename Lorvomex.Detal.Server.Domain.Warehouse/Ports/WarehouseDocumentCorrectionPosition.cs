/*
 * Positional record pairing a sale-document position ID with a return quantity; record equality
 * compares both values.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Ports
{
    public record WarehouseDocumentCorrectionPosition(int SaleDocumentPositionId, decimal ReturnQuantity);
}
