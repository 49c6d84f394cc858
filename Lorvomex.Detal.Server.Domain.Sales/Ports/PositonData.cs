/*
 * Plain carrier for one sale position: its Guid and ordinal No, the product and VAT rate ids,
 * quantity and unit in user terms, the gross price and the net, gross and VAT values.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Ports
{
    public class PositionData
    {
        public Guid Guid { get; set; }

        public int No { get; set; }

        public int ProductId { get; set; }

       

        public int VatRateId { get; set; }

        public decimal UserQuantity { get; set; }

        public string UserUnit { get; set; } = string.Empty;

        public decimal PriceGross { get; set; }

        public decimal ValueNet { get; set; }

        public decimal ValueGross { get; set; }

        public decimal ValueVat { get; set; }
    }
}
