/*
 * A single line item of an origin document, with its quantity in the recorded unit.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;

public record OriginDocumentPosition(Guid Guid, int No, int ProductId, string Description, decimal RecordQuantity, string RecordUnit, bool IsStockForSaleAvailable)
{
    /// <summary>
    /// Only an object initializer or a with-expression can set this; otherwise it stays empty.
    /// </summary>
    public string ProductCode { get; init; } = string.Empty;
}
