/*
 * Exception whose message names the invoice id that was not found.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Business;

public class InvoiceNotFoundException(int Id) : Exception($"Invoice {Id} not found.");
