/*
 * Header data of one sale document, identified by both a Guid and an integer Id. Amounts appear in
 * two forms: Pln-suffixed net and VAT values beside plain NetValue and GrossValue. It also carries
 * contractor identifiers and a contractor kind from LorvomexEnums, and every string defaults to
 * empty.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Sales.Data;

public class RetrieveSaleDocumentDto
{
    public System.Guid Guid { get; set; }

    public int Id { get; set; }

    public string DocumentNumber { get; set; } = string.Empty;

    public System.DateTime IssueDate { get; set; }

    public System.DateTime SaleDate { get; set; }

    public System.DateTime MaturityDate { get; set; }

    public int ReceiptNumber { get; set; }

    public decimal NetValuePln { get; set; }

    public decimal VatValuePln { get; set; }

    public decimal NetValue { get; set; }

    public decimal GrossValue { get; set; }

    public string ContractorCode { get; set; } = string.Empty;

    public string ContractorAddress { get; set; } = string.Empty;

    public string ContractorNip { get; set; } = string.Empty;

    public string ContractorPesel { get; set; } = string.Empty;

    public LorvomexEnums.ContractorKindType ContractorKindType { get; set; }
}
