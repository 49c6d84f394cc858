/*
 * Contract for filling a ZPL label template with a product's data and returning the resulting
 * code.
 */
using static Lorvomex.Detal.Common.Infrastructure.Services.LabelPrinterService;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public interface IZplPrepareService
    {
        public string ZplCodeReplace(string zplCode, ProductLabelToPrint product);
    }
}
