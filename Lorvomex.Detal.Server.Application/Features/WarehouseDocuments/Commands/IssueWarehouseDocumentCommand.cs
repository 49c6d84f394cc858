/*
 * MediatR command describing a warehouse document to issue: a caller-supplied Guid, a UTC issue
 * date, a buyer referenced only by Id, and numbered product positions with quantity and unit,
 * answered by an IResult wrapping IssueWarehouseDocumentCommandResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;

public class IssueWarehouseDocumentCommand : IRequest<IResult<IssueWarehouseDocumentCommandResponse>>
{
    public Guid Guid { get; set; }

    public DateTime IssueDateUtc { get; set; }

    /// <summary>
    /// These defaults keep Buyer and Positions non-null when they are not set, though the validator
    /// still rejects an empty Positions list.
    /// </summary>
    public Contractor Buyer { get; set; } = new();

    public IReadOnlyList<Position> Positions { get; set; } = Array.Empty<Position>();

    public class Contractor
    {
        public int Id { get; set; }
    }

    public class Position
    {
        public Guid Guid { get; set; }

        public int No { get; set; }

        public int ProductId { get; set; }

        public decimal UserQuantity { get; set; }

        public string UserUnit { get; set; } = string.Empty;
    }
}
