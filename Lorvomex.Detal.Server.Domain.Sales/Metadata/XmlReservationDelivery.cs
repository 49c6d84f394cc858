/*
 * Carries the same reservation fields as XmlReservation except the realized quantity, plus a
 * delivery id and a price; the warehouse is again written as InventoryId.
 */
using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Sales.Metadata
{
    public class XmlReservationDelivery
    {
        [XmlElement]
        public int Id { get; set; }

        [XmlElement]
        public int PositionId { get; set; }

        [XmlElement]
        public int NodeId { get; set; }

        [XmlElement]
        public decimal AvailableQuantity { get; set; }

        [XmlElement]
        public decimal ReservedQuantity { get; set; }

        [XmlElement]
        public decimal ReservedQuantityAuxiliary { get; set; }

        [XmlElement("InventoryId")]
        public int WarehouseId { get; set; }

        /// <summary>
        /// DeliveryId and Price have no counterpart in XmlReservation.
        /// </summary>
        [XmlElement]
        public int DeliveryId { get; set; }

        [XmlElement]
        public decimal Price { get; set; }
    }
}
