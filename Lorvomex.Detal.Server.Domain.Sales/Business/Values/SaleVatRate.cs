/*
 * Mutable pair of a VAT rate identifier and its decimal value.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Business.Values
{
    public class SaleVatRate
    {
        public int Id { get; set; }
        public decimal Value { get; set; }
    }
}
