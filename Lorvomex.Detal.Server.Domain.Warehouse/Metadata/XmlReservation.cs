using System.Xml.Serialization;
namespace Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

/// <summary>
/// Rezerwacja
/// </summary>
public class XmlReservation
{
    /// <summary>
    /// ID rezerwacji
    /// </summary>
    [XmlElement]
    public int Id { get; set; }

	/// <summary>
	/// ID pozycji
	/// </summary>
	[XmlElement]
	public int PositionId { get; set; }

	/// <summary>
	/// Id węzła
	/// </summary>
	[XmlElement]
	public int NodeId { get; set; }

	/// <summary>
	/// Ilość dostępna
	/// </summary>
	[XmlElement]
	public decimal AvailableQuantity { get; set; }

	/// <summary>
	/// Ilość zarezerwowana
	/// </summary>
	[XmlElement]
	public decimal ReservedQuantity { get; set; }

	/// <summary>
	/// Ilość zarezerwowana uzupełniająca
	/// </summary>
	[XmlElement]
	public decimal ReservedQuantityAuxiliary { get; set; }

	/// <summary>
	/// Ilość zrealizowana
	/// </summary>
	[XmlElement("RealizedReservedQuantity")]
	public decimal RealizedQuantity { get; set; }

	/// <summary>
	/// ID Magazynu
	/// </summary>
	[XmlElement("InventoryId")]
	public int WarehouseId { get; set; }
}
