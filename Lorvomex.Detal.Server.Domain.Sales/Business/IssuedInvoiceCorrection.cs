/*
 * Pairs an invoice correction with the document number it was issued under.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Business
{
    public record IssuedInvoiceCorrection(InvoiceCorrection InvoiceCorrection, DocumentNumber Number) : InvoiceCorrection(InvoiceCorrection);
}
