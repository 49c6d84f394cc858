/*
 * Immutable value-equal record that carries only one warehouse document id.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record MarkWarehouseDocumentSettledRequest(int WarehouseDocumentId);
