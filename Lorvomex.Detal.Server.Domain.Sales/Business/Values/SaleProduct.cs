/*
 * Mutable product data for a sale line, returned by ISaleDocumentRepository.RetrieveProductAsync
 * for a chosen SalePriceType; every string property defaults to empty rather than null.
 */
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Business.Values
{
    public class SaleProduct
    {
        public int Id { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string RecordUnit { get; set; } = string.Empty;
        public string Additional1Unit { get; set; } = string.Empty;
        public decimal RatioOfAdditional1Unit { get; set; }
        public string Additional2Unit { get; set; } = string.Empty;
        public decimal RatioOfAdditional2Unit { get; set; }
        public string JPK_V7 { get; set; } = string.Empty;
        public string CN { get; set; } = string.Empty;
        public string PKWiU { get; set; } = string.Empty;
        public decimal BasePrice { get; set; }
        /// <summary>
        /// SalePrice is held apart from BasePrice, and SalePriceKind records which PriceKind it is;
        /// unset decimals stay at zero.
        /// </summary>
        public decimal SalePrice { get; set; }
        public PriceKind SalePriceKind { get; set; }
    }
}
