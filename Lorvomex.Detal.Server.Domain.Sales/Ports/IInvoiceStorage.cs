/*
 * Port that turns an invoice or invoice correction into its issued form asynchronously.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;

namespace Lorvomex.Detal.Server.Domain.Sales.Ports
{
    public interface IInvoiceStorage
    {
        Task<IssuedInvoice> IssueInvoice(Invoice invoice);
        Task<IssuedInvoiceCorrection> IssueInvoiceCorrection(InvoiceCorrection invoiceCorrection);
    }
}
