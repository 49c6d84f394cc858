/*
 * Pairs a receipt with its document number, copying all the receipt's values.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Business;

public record IssuedReceipt(
    Receipt Receipt,
    DocumentNumber Number
) : Receipt(Receipt);
