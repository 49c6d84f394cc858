/*
 * Declares one asynchronous operation that produces correction documents for a sale document from
 * given positions and returns two ids.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Ports;

public interface IWarehouseDocumentCorrectionStorage
{
    Task<(int WzIdDk, int WzIdDm)> GenerateWzCorrectionForSaleDocument(
        int saleDocumentId,
        int userId,
        string userName,
        IReadOnlyList<WarehouseDocumentCorrectionPosition> positions);
}
