/*
 * Carries one sale document with its header dates, totals, contractor details and positions,
 * filled through object initializers and the constructor. Contractor strings default to empty.
 * Position Code, Description and Ean are nullable, so consumers see "" or null for missing data.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public class RetrieveSaleByIdQueryResponse
{
    /// <summary>
    /// Guid has a public setter, unlike the init-only Id, so it can be reassigned after
    /// construction. ReceiptNumber is settable the same way.
    /// </summary>
    public Guid Guid { get; set; }

    public int Id { get; init; }

    public string DocumentNumber { get; init; } = null!;

    public DateTime IssueDate { get; init; }

    public DateTime SaleDate { get; init; }

    public DateTime MaturityDate { get; init; }

    public int ReceiptNumber { get; set; }

    public decimal NetValuePln { get; init; }

    public decimal VatValuePln { get; init; }

    public decimal NetValue { get; init; }

    public decimal GrossValue { get; init; }

    public ContractorKindType ContractorKindType { get; init; }

    /// <summary>
    /// These four contractor strings start as String.Empty, so an unset value reads as "" rather
    /// than null.
    /// </summary>
    public string ContractorCode { get; init; } = String.Empty ;

    public string ContractorAddress { get; init; } = String.Empty;

    public string ContractorNip { get; init; } = String.Empty;

    public string ContractorPesel { get; init; } = String.Empty;

    public IReadOnlyList<Position> Positions { get; }

    public RetrieveSaleByIdQueryResponse(IReadOnlyList<Position> positions)
    {
        // A null positions argument becomes an empty List.
        Positions = positions ?? new List<Position>();
    }

    public class Position
    {
        public Guid Guid { get; set; }

        public int Id { get; init; }

        public int No { get; init; }

        public int ProductId { get; init; }
        
        /// <summary>
        /// Code, Description and Ean may be null. Unit and RecordUnit are declared non-null, yet
        /// they still start null until assigned.
        /// </summary>
        public string? Code { get; init; }
        
        public string? Description { get; init; }

        public string? Ean { get; init; }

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

        public ProductType ProductType { get; init; }
    }
}
