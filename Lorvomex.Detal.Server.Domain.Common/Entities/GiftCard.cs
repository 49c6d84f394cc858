/*
 * Entity that ties a gift card to a product id and a decimal value.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class GiftCard : DefaultEntity
{
    public int ProductId { get; set; }
    public decimal Value { get; set; }
}
