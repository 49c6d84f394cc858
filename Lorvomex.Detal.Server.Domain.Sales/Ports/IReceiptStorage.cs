/*
 * Port that turns a receipt or receipt correction into its issued form asynchronously.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;

namespace Lorvomex.Detal.Server.Domain.Sales.Ports
{
    public interface IReceiptStorage
    {
        Task<IssuedReceipt> IssueReceipt(Receipt receipt);
        Task<IssuedReceiptCorrection> IssueReceiptCorrection(ReceiptCorrection receiptCorrection);
    }
}
