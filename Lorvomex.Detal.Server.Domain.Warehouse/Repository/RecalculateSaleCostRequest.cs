/*
 * Immutable record that pairs a sale document id and a warehouse document id with five integer
 * options.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record RecalculateSaleCostRequest(
    int SaleDocumentId,
    int WarehouseDocumentId,
    int RewriteRlks,
    int CalculateServices,
    int CalculateSets,
    int CalculateDocument,
    int AfterDelete);
