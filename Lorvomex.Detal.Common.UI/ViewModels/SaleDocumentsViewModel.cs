/*
 * Holds one row of a sale document list: id, code, date, gross value and contractor data.
 */
namespace Lorvomex.Detal.Common.UI.ViewModels;

public class SaleDocumentsViewModel
{
    public int Id { get; set; }
    public string Code { get; set; }
    public DateTime IssueDate { get; set; }
    public decimal GrossValue { get; set; }
    public string ContractorCode { get; set; }
    public string ContractorName { get; set; }
    public string ContractorNIP { get; set; }
}
