/*
 * One row of a sale document list: id, code, issue date, contractor name, code and Nip, and gross
 * value; strings default to empty rather than null.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Data;

public class RetrieveAllSaleDocumentsQueryDto
{
    public int Id { get; set; }

    public string Code { get; set; } = string.Empty;

    public DateTime IssueDate { get; set; }

    public string ContractorName { get; set; } = string.Empty;

    public string ContractorCode { get; set; } = string.Empty;

    public string ContractorNip { get; set; } = string.Empty;

    public decimal GrossValue { get; set; }
}
