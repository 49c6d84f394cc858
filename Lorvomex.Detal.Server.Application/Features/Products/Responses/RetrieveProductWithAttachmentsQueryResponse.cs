/*
 * Extends the single-product response with a list of attachments, each holding file details, a
 * photo flag and optional photo bytes.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductWithAttachmentsQueryResponse : RetrieveProductQueryResponse
{
  /// <summary>
  /// The base constructor runs first and sets Prices and Units to empty lists; this one then does
  /// the same for Attachments.
  /// </summary>
  public RetrieveProductWithAttachmentsQueryResponse()
  {
    Attachments = new List<Attachment>();
  }

  public IReadOnlyList<Attachment> Attachments { get; init; }

  public class Attachment
  {
    public int Id { get; init; }

    public string? Name { get; init; }

    public string? FullName { get; init; }

    public string? Description { get; init; }

    public string? Extension { get; init; }

    public decimal FileSize { get; init; }

    public bool IsPhoto { get; init; }

    public byte[]? Photo { get; init; }

    public decimal? PricePerKg { get; set; }

    public decimal? PricePerLiter { get; set; }

    public decimal? WeightConverter { get; set; }

    public decimal? CapacityConverter { get; set; }

    public decimal? MinPriceLastThirtyDays { get; set; }
  }
}
