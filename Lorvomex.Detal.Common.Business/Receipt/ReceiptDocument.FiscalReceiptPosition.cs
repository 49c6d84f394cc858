using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.Business.Receipt
{
    public partial class ReceiptDocument
    {
        private sealed partial class FiscalReceiptPosition
        {
            /// <summary>Kopia pozycji do wydruku fiskalnego</summary>
            public FiscalReceiptPosition(IFiscalReceiptPosition source)
            {
                // Copies every field so that Price and VatRateCode can be overwritten for printing
                // without changing the receipt position.
                VatRateCode = source.VatRateCode;
                VatRateValue = source.VatRateValue;
                ProductName = source.ProductName;
                Price = source.Price;
                DiscountValueGross = source.DiscountValueGross;
                Quantity = source.Quantity;
                FiscalName = source.FiscalName;
            }
        }
    }
}
