/*
 * Carries the gift card list returned to callers; the constructor swaps a null list for an empty
 * one, so GiftCards is never null.
 */
namespace Lorvomex.Detal.Server.Application.Features.Products.Responses;

public class RetrieveAllGiftCardsQueryResponse
{
  public IReadOnlyList<GiftCard> GiftCards { get; }

  public RetrieveAllGiftCardsQueryResponse(IReadOnlyList<GiftCard> giftCards)
  {
    GiftCards = giftCards ?? new List<GiftCard>();
  }

  public class GiftCard
  {
    public int Id { get; init; }

    public int ProductId { get; init; }

    public decimal Value { get; init; }

    public string? Code { get; init; }

    public string? Name { get; init; }
  }
}
