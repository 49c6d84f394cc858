/*
 * Fills a ZPL label template for one product. It replaces @(Name)-style placeholders with the
 * product's code, name, unit, prices and barcode, then passes the text through ReplacePolishChars.
 */
using System.Text;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class ZplPrepareService : IZplPrepareService
    {
        public string ZplCodeReplace(
            string zplCode,
            LabelPrinterService.ProductLabelToPrint product
        )
        {
            StringBuilder sb = new StringBuilder(zplCode);
            sb.Replace("@(Code)", product.Code);
            sb.Replace("@(Name)", product.Name);
            sb.Replace("@(UnitOfMeasurement)", product.UnitOfMeasurement.ToLowerInvariant());
            // N2 formats with the current culture, two decimals and group separators; for example,
            // 1234.5 becomes 1,234.50 under an English culture.
            sb.Replace("@(CurrentGrossPrice)", product.CurrentGrossPrice.ToString("N2"));
            sb.Replace("@(CheapestMonthPrice)", product.CheapestMonthPrice.ToString("N2"));
            sb.Replace("@(Barcode)", product.Barcode);
            // A missing price per kg or per liter prints as a dash.
            sb.Replace("@(PricePerKg)", product.PricePerKg?.ToString("N2") ?? "-");
            sb.Replace("@(PricePerLiter)", product.PricePerLiter?.ToString("N2") ?? "-");
            return sb.ReplacePolishChars().ToString();
        }
    }
}
