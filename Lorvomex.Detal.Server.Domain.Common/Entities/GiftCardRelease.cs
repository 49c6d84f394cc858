/*
 * Holds one released gift card: its card number, value and product, and who released it and when.
 * Unlike GiftCard, it does not derive from DefaultEntity.
 */
namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class GiftCardRelease
{
    public int? Id { get; set; }
    public int GiftCardId { get; set; }
    public int ProductId { get; set; }
    public string CardNumber { get; set; }
    public decimal Value { get; set; }
    public int? ReleasedBy { get; set; }
    public DateTime? ReleasedAt { get; set; }
}
