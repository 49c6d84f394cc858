/*
 * Carries the result of issuing an invoice: header dates and totals plus the line positions.
 * Values come from object initializers and the constructor. The init-only properties cannot be
 * changed after the object is built.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public class IssueInvoiceCommandResponse
{
    public Guid Guid { get; init; }

    public int Id { get; init; }

    public string DocumentNumber { get; init; } = null!;

    public DateTime IssueDate { get; init; }

    public DateTime SaleDate { get; init; }

    public DateTime MaturityDate { get; init; }

    public decimal NetValuePln { get; init; }

    public decimal VatValuePln { get; init; }

    public decimal NetValue { get; init; }

    public decimal GrossValue { get; init; }

    public IReadOnlyList<Position> Positions { get; }

    /// <summary>
    /// Positions is set only here. A null argument becomes an empty List, so callers can enumerate
    /// Positions without a null check.
    /// </summary>
    public IssueInvoiceCommandResponse(IReadOnlyList<Position> positions)
    {
        Positions = positions ?? new List<Position>();
    }

    public class Position
    {
        public Guid Guid { get; init; }

        public int Id { get; init; }

        public int No { get; init; }

        public int ProductId { get; init; }

        /// <summary>
        /// Strings initialised to null! start out null until an initializer assigns them. The
        /// operator only silences compiler warnings and adds no runtime check.
        /// </summary>
        public string Description { get; init; } = null!;

        public decimal Quantity { get; init; }

        public decimal RecordQuantity { get; init; }

        public string Unit { get; init; } = null!;

        public string RecordUnit { get; init; } = null!;

        public decimal PriceValuePln { get; init; }

        public decimal PriceValue { get; init; }

        public decimal NetValuePln { get; init; }

        public decimal VatValuePln { get; init; }

        public decimal NetValue { get; init; }

        public decimal GrossValue { get; init; }

        public int VatRateId { get; init; }
    }
}
