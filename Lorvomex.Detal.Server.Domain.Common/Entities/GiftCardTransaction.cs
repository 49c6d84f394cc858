/*
 * Records one decimal amount against a gift card release by GiftCardReleaseId, with an optional
 * id, user and date.
 */
namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class GiftCardTransaction
{
    public int? Id { get; set; }
    public int GiftCardReleaseId { get; set; }
    public decimal Value { get; set; }
    public int? TransactionBy { get; set; }
    public DateTime? TransactionDate { get; set; }
}
