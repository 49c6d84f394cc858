/*
 * Warehouse document summary whose issue and operation dates are nullable and may stay unset; the
 * number defaults to empty.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Data
{
    public class IssueWarehouseDocumentDto
    {
        public int Id { get; set; }

        public string DocumentNumber { get; set; } = String.Empty;

        public DateTime? IssueDate { get; set; }

        public DateTime? OperationDate { get; set; }

        public int RecipientId { get; set; }
    }
}
