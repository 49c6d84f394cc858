/*
 * Immutable record that pairs a product id with a warehouse id and is compared by value.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record BlockProductRequest(int ProductId, int WarehouseId);
