/*
 * Describes one product attachment with its file details and optional Content bytes; all values
 * are init-only and are set when the object is created.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveProductAttachmentsByIdQueryResponse
{
  public int Id { get; init; }

  public string? Name { get; init; }

  public string? FullName { get; init; }

  public string? Description { get; init; }

  public string? Extension { get; init; }

  public decimal FileSize { get; init; }

  public byte[]? Content { get; init; }
}
