/*
 * Holds one product group's settable fields, including both the optional Photo bytes and an
 * optional PhotoStamp Guid.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductGroupByIdQueryResponse
{
  public int? AppId { get; set; }

  public string? Name { get; set; }

  public string? Description { get; set; }

  public int ErpId { get; set; }

  public byte[]? Photo { get; set; }

  public int Order { get; set; }

  public bool IsActive { get; set; }

  public Guid? PhotoStamp { get; set; }
}
