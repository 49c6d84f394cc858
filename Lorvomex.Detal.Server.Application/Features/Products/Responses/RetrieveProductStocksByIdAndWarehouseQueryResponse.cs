/*
 * Lists a product's stock per warehouse. Each row names the warehouse, gives the quantities held
 * and for sale, and carries the product Id and type.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductStocksByIdAndWarehouseQueryResponse
{
  public IReadOnlyList<ProductStocks> Stocks { get; }

  public RetrieveProductStocksByIdAndWarehouseQueryResponse(IReadOnlyList<ProductStocks> stocks)
  {
    // Null input becomes an empty list.
    Stocks = stocks ?? new List<ProductStocks>();
  }

  public class ProductStocks
  {
    public int ProductId { get; init; }

    public LorvomexEnums.ProductType ProductType { get; init; }

    public string? WarehouseName { get; init; }

    public string? WarehouseAddress { get; init; }

    public decimal QuantityInWarehouse { get; init; }

    public decimal QuantityForSale { get; init; }
  }
}
