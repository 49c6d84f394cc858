/*
 * Port that asynchronously supplies the SaleCharacteristics for each of the four sale document
 * kinds: invoice, receipt and their corrections.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;

namespace Lorvomex.Detal.Server.Domain.Sales.Ports
{
    public interface ISaleCharacteristicsFactory
    {
        Task<SaleCharacteristics> CreateForInvoice();
        Task<SaleCharacteristics> CreateForInvoiceCorrection();
        Task<SaleCharacteristics> CreateForReceipt();
        Task<SaleCharacteristics> CreateForReceiptCorrection();
    }
}
