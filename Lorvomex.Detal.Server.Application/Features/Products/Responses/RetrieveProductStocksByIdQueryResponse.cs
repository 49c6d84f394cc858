/*
 * Lists stock rows per warehouse with name, address, quantity held and quantity for sale; the rows
 * carry no product Id, and a null list becomes empty.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductStocksByIdQueryResponse
{
  public IReadOnlyList<ProductStocks> Stocks { get; }

  public RetrieveProductStocksByIdQueryResponse(IReadOnlyList<ProductStocks> stocks)
  {
    Stocks = stocks ?? new List<ProductStocks>();
  }

  public class ProductStocks
  {
    public string? WarehouseName { get; init; }

    public string? WarehouseAddress { get; init; }

    public decimal QuantityInWarehouse { get; init; }

    public decimal QuantityForSale { get; init; }
  }
}
