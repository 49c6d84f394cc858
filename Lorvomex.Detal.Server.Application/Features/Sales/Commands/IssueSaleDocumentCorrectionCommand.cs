/*
 * Request to issue a correction against the sale document named by SaleDocumentId. It carries a
 * refund type, a reason and the positions being returned, each pointing at a source position.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Commands;

public class IssueSaleDocumentCorrectionCommand : IRequest<IResult<IssueSaleDocumentCorrectionCommandResponse>>
{
    public int SaleDocumentId { get; set; }
    public Guid Guid { get; set; }
    public DateTime IssueDateUtc { get; set; }
    public AppEnums.RefundType RefundType { get; set; }
    /// <summary>
    /// The defaults keep CorrectionReason and Positions non-null when the caller omits them, though
    /// both may still be empty.
    /// </summary>
    public string CorrectionReason { get; set; } = string.Empty;
    public IReadOnlyList<Position> Positions { get; set; } = Array.Empty<Position>();

    public IssueSaleDocumentCorrectionCommand()
    {
    }

    public class Position
    {
        public Guid Guid { get; set; }
        public int SourcePositionId { get; set; }
        public decimal ReturnQuantity { get; set; }
        public LorvomexEnums.ProductType ProductType { get; set; }
    }
}
