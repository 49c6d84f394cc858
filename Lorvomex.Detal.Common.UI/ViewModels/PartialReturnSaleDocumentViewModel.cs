/*
 * Header of a sale document offered for partial return, together with its return lines. The values
 * are set once through init accessors.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.ViewModels;

public class PartialReturnSaleDocumentViewModel
{
    public Guid Guid { get; set; }
    public int Id { get; init; }
    public string DocumentNumber { get; init; }
    public DateTime IssueDate { get; init; }
    public DateTime SaleDate { get; init; }
    public DateTime MaturityDate { get; init; }
    public int ReceiptNumber { get; init; }
    public decimal NetValuePln { get; init; }
    public decimal VatValuePln { get; init; }
    public decimal NetValue { get; init; }
    public decimal GrossValue { get; init; }
    /// <summary>
    /// The contractor text fields default to empty strings, so bindings never see null unless null
    /// is assigned.
    /// </summary>
    public string ContractorCode { get; init; } = string.Empty;
    public string ContractorAddress { get; init; } = string.Empty;
    public string ContractorNip { get; init; } = string.Empty;
    public string ContractorPesel { get; init; } = string.Empty;
    public LorvomexEnums.ContractorKindType ContractorKindType { get; init; }

    /// <summary>
    /// Starts as an empty list, so a document with no lines can still be enumerated.
    /// </summary>
    public List<PartialReturnSaleDocumentPositionsViewModel> Positions { get; init; } = new();
}
