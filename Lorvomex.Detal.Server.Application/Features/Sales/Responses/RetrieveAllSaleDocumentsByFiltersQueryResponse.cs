/*
 * Returns the sale documents matched by filters, each with a code, issue date, gross value and
 * contractor fields.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public class RetrieveAllSaleDocumentsByFiltersQueryResponse
{
    public RetrieveAllSaleDocumentsByFiltersQueryResponse(IReadOnlyList<SaleDocument> saleDocuments)
    {
        // A null list is replaced by an empty one, so SaleDocuments is never null.
        SaleDocuments = saleDocuments ?? [];
    }

    public IReadOnlyList<SaleDocument> SaleDocuments { get; }

    /// <summary>
    /// Unlike the init-only responses, these properties have public setters and can be changed
    /// after construction.
    /// </summary>
    public class SaleDocument
    {
        public int Id { get; set; }
        public string Code { get; set; } = null!;

        public DateTime IssueDate { get; set; }

        public decimal GrossValue { get; set; }

        public string ContractorName { get; set; } = null!;

        public string ContractorCode { get; set; } = null!;

        public string ContractorNip { get; set; } = null!;

    }
}
