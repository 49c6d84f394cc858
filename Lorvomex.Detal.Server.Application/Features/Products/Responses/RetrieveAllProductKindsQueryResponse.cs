/*
 * Wraps the product kinds list, each entry an Id and optional Name; a null list passed in becomes
 * empty.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveAllProductKindsQueryResponse
{
  public IReadOnlyList<Kind> Kinds { get; }

  public RetrieveAllProductKindsQueryResponse(IReadOnlyList<Kind> kinds)
  {
    Kinds = kinds ?? new List<Kind>();
  }

  public class Kind
  {
    public int Id { get; init; }

    public string? Name { get; init; }
  }
}
