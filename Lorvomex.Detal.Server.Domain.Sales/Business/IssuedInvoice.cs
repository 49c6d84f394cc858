/*
 * Pairs an invoice with its number, copying the invoice's fields into the base record.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Business;

public record IssuedInvoice(Invoice Invoice, DocumentNumber Number) : Invoice(Invoice);
