/*
 * Lists products for quick sale with code, name, unit, price, Order, amount for sale and type, all
 * init-only and fixed once created.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductsForQucikSaleQueryResponse
{
  public IReadOnlyList<ProductQuickSale> Products { get; }

  public RetrieveProductsForQucikSaleQueryResponse(IReadOnlyList<ProductQuickSale> products)
  {
    // Falls back to an empty list when given null.
    Products = products ?? new List<ProductQuickSale>();
  }

  public class ProductQuickSale
  {
    public int Id { get; init; }

    public string? Code { get; init; }

    public string? Name { get; init; }

    public string? RecordUnitMeasure { get; init; }

    public decimal Price { get; init; }

    public int Order { get; init; }

    public decimal AmountToSale { get; init; }

    public LorvomexEnums.ProductType Type { get; init; }
  }
}
