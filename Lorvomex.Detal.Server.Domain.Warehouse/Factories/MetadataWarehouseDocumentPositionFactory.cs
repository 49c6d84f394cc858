/*
 * Converts one origin document position into an XML warehouse position. It starts from fixed
 * defaults with an empty reservation list and copies the position's identity, description, unit
 * and quantity. When stock for sale is available, it adds one reservation for the full quantity in
 * the given warehouse.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Domain.Warehouse.Metadata;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Factories;

public class MetadataWarehouseDocumentPositionFactory : IMetadataWarehouseDocumentPositionFactory
{
    public XmlWarehouseDocumentPosition Publish(OriginDocumentPosition position, int warehouseId)
    {
        var xmlPosition = PreparePredefined(new XmlWarehouseDocumentPosition());

        xmlPosition.ModificationStatus = LorvomexEnums.ModificationStatus.New;
        xmlPosition.Guid = position.Guid;
        xmlPosition.NodeId = position.No;
        xmlPosition.ProductId = position.ProductId;
        xmlPosition.Description = position.Description;
        // Both the user unit and the user quantity take the record values, so the two sets always
        // match on a new position.
        xmlPosition.UserUnit = position.RecordUnit;
        xmlPosition.RecordUnit = position.RecordUnit;
        xmlPosition.UserQuantity = position.RecordQuantity;
        xmlPosition.RecordQuantity = position.RecordQuantity;

        // Reserves the whole RecordQuantity without checking stock amounts; the document factory's
        // SetReservation is the step that allocates partial amounts.
        if (position.IsStockForSaleAvailable)
        {
            xmlPosition.Reservations.Add(new XmlReservation
            {
                PositionId = 0,
                NodeId = position.No,
                ReservedQuantity = position.RecordQuantity,
                ReservedQuantityAuxiliary = position.RecordQuantity,
                WarehouseId = warehouseId
            });
        }

        return xmlPosition;
    }

    private XmlWarehouseDocumentPosition PreparePredefined(XmlWarehouseDocumentPosition xmlPosition)
    {
        xmlPosition.ParentId = 0;
        xmlPosition.Compensation = 0;
        xmlPosition.IsNewCorrectPosition = false;
        xmlPosition.AccountingPattern = string.Empty;
        xmlPosition.ReservationType = 1;
        // A fresh list per position, so the Add calls here and in SetReservation never share a
        // list between positions.
        xmlPosition.Reservations = new List<XmlReservation>();

        return xmlPosition;
    }
}
