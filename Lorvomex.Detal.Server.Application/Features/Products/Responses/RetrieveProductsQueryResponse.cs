/*
 * Returns a list of full product records, each with prices, units and their barcodes. Product
 * overrides equality, hashing and ToString to use only Name, so collections and displays treat
 * products by name rather than by Id. Nested lists default to empty in their constructors.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductsQueryResponse
{
  public IReadOnlyList<Product> Products { get; }

  public RetrieveProductsQueryResponse(IReadOnlyList<Product> products)
  {
    // Null input becomes an empty list.
    Products = products ?? new List<Product>();
  }

  public class Product
  {
    public Product()
    {
      Prices = new List<Price>();
      Units = new List<Unit>();
    }

    public int Id { get; init; }

    public bool IsActive { get; init; }

    public string? Code { get; init; }

    public string? Name { get; init; }

    public LorvomexEnums.ProductType Type { get; init; }

    public decimal AmountToSale { get; init; }

    public int VatRateId { get; init; }

    public string? FiscalName { get; init; }

    public string? Note { get; init; }

    public int? GroupId { get; init; }

    public bool ForAdultsOnly { get; init; }

    public bool? GroupActive { get; init; }

    public int? KindId { get; init; }

    public decimal? PricePerKg { get; init; }

    public decimal? PricePerLiter { get; init; }

    public decimal? WeightConverter { get; init; }

    public decimal? CapacityConverter { get; init; }

    public decimal? MinPriceLastThirtyDays { get; init; }

    public bool IsOnStock { get; init; }

    public IReadOnlyList<Price> Prices { get; init; }

    public IReadOnlyList<Unit> Units { get; init; }

    /// <summary>
    /// Two products count as equal when their names match, whatever their Id. For example, Id 1 and
    /// Id 2 both named Milk are equal, so Distinct or a HashSet keeps only one of them.
    /// </summary>
    public override bool Equals(object? obj)
    {
      return (obj as Product)?.Name == Name;
    }

    public override int GetHashCode()
    {
      // Kept consistent with Equals: the same name gives the same hash, and a null Name hashes to
      // 0.
      return Name?.GetHashCode() ?? 0;
    }

    public override string? ToString()
    {
      // Returns the name, which may be null.
      return Name;
    }
  }

  public class Price
  {
    public LorvomexEnums.SalePriceType Type { get; init; }

    public LorvomexEnums.PriceKind Kind { get; init; }

    public decimal Value { get; init; }

    public string? Currency { get; init; }
  }

  public class Unit
  {
    public Unit()
    {
      Barcodes = new List<string>();
    }

    public Guid Id { get; init; }

    public string? Name { get; init; }

    public string? Value { get; init; }

    public bool IsDefault { get; init; }

    public decimal Multiplier { get; init; }

    public IReadOnlyList<string> Barcodes { get; init; }
  }
}
