/*
 * Pairs an integer GiftCardRelease value with the card's decimal balance.
 */
namespace Lorvomex.Detal.Server.Domain.Common.Data
{
    public class RetrieveGiftCardBalanceDto
    {
        public int GiftCardRelease { get; set; }
        public decimal CardBalance { get; set; }
    }
}
