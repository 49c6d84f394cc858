/*
 * Flat data carrier for one VAT rate row, with Value as a decimal.
 */
namespace Lorvomex.Detal.Server.Domain.Common.Data
{
    public class RetrieveAllVatRatesQueryDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public decimal Value { get; set; }
    }
}
