/*
 * Declares a builder that turns one origin document position, for a given warehouse id, into an
 * XmlWarehouseDocumentPosition.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Factories;

public interface IMetadataWarehouseDocumentPositionFactory
{
    XmlWarehouseDocumentPosition Publish(OriginDocumentPosition position, int warehouseId);
}
