/*
 * Carries product groups for returning to callers, each with settable fields and an optional photo
 * stored as raw bytes.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveAllProductGroupsQueryResponse
{
  public IReadOnlyList<ProductGroup> ProductGroups { get; }

  public RetrieveAllProductGroupsQueryResponse(IReadOnlyList<ProductGroup> productGroups)
  {
    // A null argument becomes an empty list, so readers can enumerate ProductGroups without a null
    // check.
    ProductGroups = productGroups ?? new List<ProductGroup>();
  }

  public class ProductGroup
  {
    public int? AppId { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public int ErpId { get; set; }

    public byte[]? Photo { get; set; }

    public int Order { get; set; }

    public bool IsActive { get; set; }
  }
}
