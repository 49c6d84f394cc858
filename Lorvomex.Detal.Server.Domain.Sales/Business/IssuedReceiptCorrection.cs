/*
 * Copies an existing correction's values through the record copy constructor and adds its document
 * number.
 */
#nullable enable

namespace Lorvomex.Detal.Server.Domain.Sales.Business;

public record IssuedReceiptCorrection(ReceiptCorrection SaleDocumentCorrection, DocumentNumber Number) 
    : ReceiptCorrection(SaleDocumentCorrection);
