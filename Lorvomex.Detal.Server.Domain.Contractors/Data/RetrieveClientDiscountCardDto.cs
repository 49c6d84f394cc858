/*
 * Carries a client's id with an optional discount card number and discount.
 */
namespace Lorvomex.Detal.Server.Domain.Contractors.Data;

public class RetrieveClientDiscountCardDto
{
    public int ClientId { get; set; }
    public string? CardNumber { get; set; }
    public int? Discount { get; set; }
}
