/*
 * Returns phrase search results as rows of code, name, unit and price, plus optional per-kg,
 * per-liter, converter and thirty-day minimum values; a null list becomes empty.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductsBySearchingPhraseQueryResponse
{
  public IReadOnlyList<ProductSearch> Products { get; }

  public RetrieveProductsBySearchingPhraseQueryResponse(IReadOnlyList<ProductSearch> products)
  {
    Products = products ?? new List<ProductSearch>();
  }

  public class ProductSearch
  {
    public int Id { get; init; }

    public string? Code { get; init; }

    public string? Name { get; init; }

    public string? RecordUnitMeasure { get; init; }

    public decimal Price { get; init; }

    /// <summary>
    /// These optional values can be set after the row is built, while the fields above are
    /// init-only.
    /// </summary>
    public decimal? PricePerKg { get; set; }

    public decimal? PricePerLiter { get; set; }

    public decimal? WeightConverter { get; set; }

    public decimal? CapacityConverter { get; set; }

    public decimal? MinPriceLastThirtyDays { get; set; }
  }
}
