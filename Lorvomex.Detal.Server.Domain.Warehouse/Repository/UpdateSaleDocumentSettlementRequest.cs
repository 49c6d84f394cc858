using Lorvomex.Detal.Server.Shared;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository
{
    /// <summary>
    /// Żądanie aktualizacji ostatniego rozrachunku dla dokumentu sprzedaży
    /// </summary>
    /// <param name="SaleDocumentId">Id dokumentu sprzedaży</param>
    public record UpdateSaleDocumentSettlementRequest(int SaleDocumentId);
}
