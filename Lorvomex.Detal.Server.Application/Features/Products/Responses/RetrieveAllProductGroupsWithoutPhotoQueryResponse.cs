/*
 * Carries the product group list without image bytes; each group instead holds an optional
 * PhotoStamp Guid alongside its other settable fields.
 */
using System;
using System.Collections.Generic;

using Lorvomex.Detal.Server.Application.Features.Products.Responses;

namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveAllProductGroupsWithoutPhotoQueryResponse
{
  public IReadOnlyList<ProductGroup> ProductGroups { get; }

  public RetrieveAllProductGroupsWithoutPhotoQueryResponse(IReadOnlyList<ProductGroup> productGroups)
  {
    // Null input is swapped for an empty list, so ProductGroups is never null after construction.
    ProductGroups = productGroups ?? new List<ProductGroup>();
  }

  public class ProductGroup
  {
    public int? AppId { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public int ErpId { get; set; }

    public int Order { get; set; }

    public bool IsActive { get; set; }

    public Guid? PhotoStamp { get; set; }
  }
}
