/*
 * Reports a product's stock per warehouse, plus a separate entry for the default warehouse.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductInventoryStateQueryResponse
{
  public ProductInventoryState DefaultWarehouse { get; }

  public IReadOnlyList<ProductInventoryState> InventoryState { get; }

  public RetrieveProductInventoryStateQueryResponse(
    ProductInventoryState defaultWarehouse,
    IReadOnlyList<ProductInventoryState> inventoryState)
  {
    // Stored as passed with no fallback, unlike InventoryState, which turns a null list into an
    // empty one.
    DefaultWarehouse = defaultWarehouse;
    InventoryState = inventoryState ?? new List<ProductInventoryState>();
  }

  public class ProductInventoryState
  {
    public int WarehouseId { get; init; }

    public decimal ForSale { get; init; }

    public decimal InStock { get; init; }
  }
}
