/*
 * Declares builders of XmlWarehouseDocument: New starts from an OriginDocument and Publish from a
 * FilledOriginDocument. SetReservation alters an existing document using available stock keyed by
 * product id.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Factories;

public interface IMetadataWarehouseDocumentFactory
{
    XmlWarehouseDocument New(OriginDocument receipt);

    XmlWarehouseDocument Publish(FilledOriginDocument saleDocument);

    void SetReservation(XmlWarehouseDocument warehouseDocument, Dictionary<int, decimal> availableStocksByProductId);
}
