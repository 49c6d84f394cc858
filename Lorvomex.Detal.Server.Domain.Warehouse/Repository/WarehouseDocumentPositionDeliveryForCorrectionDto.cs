/*
 * Immutable record holding one delivery's quantity, value, code and product id, tied to a
 * warehouse document position by id; init-only properties fix every field when the record is
 * created.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public record WarehouseDocumentPositionDeliveryForCorrectionDto
{
    public int DeliveryId { get; init; }

    public int WarehouseDocumentPositionId { get; init; }

    public decimal Quantity { get; init; }

    public decimal Value { get; init; }

    /// <summary>
    /// Defaults to empty rather than null when it is left unset.
    /// </summary>
    public string DeliveryCode { get; init; } = string.Empty;

    public int ProductId { get; init; }
}
