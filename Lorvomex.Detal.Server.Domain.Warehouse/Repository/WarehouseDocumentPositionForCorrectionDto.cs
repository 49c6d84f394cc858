/*
 * Immutable record describing a warehouse document position: its product data, units, quantities,
 * price, source and sale operation links, and the deliveries that belong to it. The two usings
 * supply the IReadOnlyList type and Array.Empty used to default Deliveries.
 */
using System;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record WarehouseDocumentPositionForCorrectionDto
{
    public int Id { get; init; }

    public short OrderNumber { get; init; }

    public int ProductId { get; init; }

    /// <summary>
    /// Only string here with a default value; the other string properties stay null unless they are
    /// initialised.
    /// </summary>
    public string ProductCode { get; init; } = string.Empty;

    public string ProductName { get; init; }

    public string Description { get; init; }

    public string UserUnit { get; init; }

    public string RecordUnit {get; init;}

    public decimal QuantityPerSet { get; init; }

    public decimal RecordQuantity { get; init; }

    public decimal Price { get; init; }

    public string AccountingPattern { get; init; }
    
    public string ForeignCode { get; init; }

    public int Register { get; init; }

    public int SourceOperationId { get; init; }

    /// <summary>
    /// Nullable, unlike SourceOperationId, so a position can carry no sale link.
    /// </summary>
    public int? SalePositionOperationId { get; init; }

    public int? SalePositionId { get; init; }

    /// <summary>
    /// Defaults to a shared empty array, so an unset list enumerates as empty instead of being
    /// null.
    /// </summary>
    public IReadOnlyList<WarehouseDocumentPositionDeliveryForCorrectionDto> Deliveries { get; init; } = Array.Empty<WarehouseDocumentPositionDeliveryForCorrectionDto>();
}
