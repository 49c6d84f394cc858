/*
 * Builds XmlSaleDocument metadata asynchronously: the New overloads take documents not yet issued,
 * and the Publish overloads take their issued counterparts. There is one overload of each for
 * invoices, receipts and both kinds of correction.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Metadata;

namespace Lorvomex.Detal.Server.Domain.Sales.Factories
{
    public interface IMetadataSaleDocumentFactory
    {
        Task<XmlSaleDocument> New(Invoice invoice);
        Task<XmlSaleDocument> New(Receipt receipt);
        Task<XmlSaleDocument> New(ReceiptCorrection saleDocumentCorrection);
        Task<XmlSaleDocument> New(InvoiceCorrection saleDocumentCorrection);
        Task<XmlSaleDocument> Publish(IssuedInvoice invoice);
        Task<XmlSaleDocument> Publish(IssuedReceipt receipt);
        Task<XmlSaleDocument> Publish(IssuedReceiptCorrection saleDocumentCorrection);
        Task<XmlSaleDocument> Publish(IssuedInvoiceCorrection saleDocumentCorrection);
    }
}
