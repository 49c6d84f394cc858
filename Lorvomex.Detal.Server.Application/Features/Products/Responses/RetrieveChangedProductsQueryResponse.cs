/*
 * Reports changed and deleted products as two lists filled through the constructor. Each changed
 * product carries its prices and units, and each unit carries its barcodes. Every nested list
 * starts empty, so a product built without them still enumerates without null checks. Deleted
 * products carry only an Id and a ModifyDate.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveChangedProductsQueryResponse
{
  public IReadOnlyList<Product> ChangedProducts { get; }

  public IReadOnlyList<DeletedProduct> DeletedProducts { get; }

  public RetrieveChangedProductsQueryResponse(
    IReadOnlyList<Product> products, IReadOnlyList<DeletedProduct> deletedProducts)
  {
    // Both lists fall back to empty independently, so either side may be passed as null.
    ChangedProducts = products ?? new List<Product>();
    DeletedProducts = deletedProducts ?? new List<DeletedProduct>();
  }

  public class Product
  {
    public Product()
    {
      Prices = new List<Price>();
      Units = new List<Unit>();
    }

    public int Id { get; init; }

    public DateTime ModifyDate { get; init; }

    public bool IsActive { get; init; }

    public string? Code { get; init; }

    public string? Name { get; init; }

    public LorvomexEnums.ProductType Type { get; init; }

    public int VatRateId { get; init; }

    public string? FiscalName { get; init; }

    public string? Note { get; init; }

    public int? GroupId { get; init; }

    public int? KindId { get; init; }

    /// <summary>
    /// Unlike the init-only fields above, the per-kg, per-liter, converter and thirty-day minimum
    /// prices have setters, so they can be filled in after the object is built.
    /// </summary>
    public decimal? PricePerKg { get; set; }

    public decimal? PricePerLiter { get; set; }

    public decimal? WeightConverter { get; set; }

    public decimal? CapacityConverter { get; set; }

    public decimal? MinPriceLastThirtyDays { get; set; }

    /// <summary>
    /// The constructor sets this to an empty list; an object initializer may replace it, and a null
    /// assigned there is kept.
    /// </summary>
    public IReadOnlyList<Price> Prices { get; init; }

    public IReadOnlyList<Unit> Units { get; init; }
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

  public class DeletedProduct
  {
    public int Id { get; init; }

    public DateTime ModifyDate { get; init; }
  }
}
