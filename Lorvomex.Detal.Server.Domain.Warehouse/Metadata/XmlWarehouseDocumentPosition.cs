using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Lorvomex.Detal.Server.Shared.WellKnown;
namespace Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

/// <summary>
/// Pozycja dokumentu magazynowego
/// </summary>
[XmlRoot("InventoryPosition")]
public class XmlWarehouseDocumentPosition
{
    /// <summary>
    /// ID pozycji dokumentu
    /// </summary>
    [XmlElement]
    public int Id { get; set; }

    /// <summary>
    /// Powiązana pozycja na dokumencie źródłowym
    /// </summary>
    [XmlElement]
    public int Compensation { get; set; }

    /// <summary>
    /// Id węzła
    /// </summary>
    [XmlElement]
    public int NodeId { get; set; }

	/// <summary>
	/// ID Pozycji nadrzędnej
	/// </summary>
	[XmlElement]
	public int ParentId { get; set; }

	/// <summary>
	/// Lp
	/// </summary>
	[XmlElement("OrdinalNumber")]
    public int? No { get; set; }

	/// <summary>
	/// GUID Pozycji dok.
	/// </summary>
	[XmlElement]
	public Guid Guid { get; set; }

	/// <summary>
	/// ProduktId
	/// </summary>
	[XmlElement]
    public int ProductId { get; set; }

	/// <summary>
	/// Opis
	/// </summary>
	[XmlElement]
	public string Description { get; set; }

	/// <summary>
	/// Jm
	/// </summary>
	[XmlElement("UnitOfMeasurement")]
    public string UserUnit { get; set; }

	/// <summary>
	/// Jmet
	/// </summary>
	[XmlElement("EvidenceUnitOfMeasurement")]
    public string RecordUnit { get; set; }

	/// <summary>
	/// Jm
	/// </summary>
	[XmlElement("Quantity")]
	public decimal UserQuantity { get; set; }

	/// <summary>
	/// Dod jmeta
	/// </summary>
	[XmlElement("UnitQuantity")]
    public decimal QuantityPerSet { get; set; }

	/// <summary>
	/// JM met
	/// </summary>
	[XmlElement("EvidenceQuantity")]
    public decimal RecordQuantity { get; set; }

	/// <summary>
	/// Il. dok.
	/// </summary>
	[XmlElement("ReservationQuantity")]
    public decimal ReservationQuantity { get; set; }

	/// <summary>
	/// RezTyp
	/// </summary>
	[XmlElement]
    public short ReservationType { get; set; }

	/// <summary>
	/// Rachunki / wzorzec magazynowy
	/// </summary>
	[XmlElement]
    public string AccountingPattern { get; set; }

	/// <summary>
	/// Cena
	/// </summary>
	[XmlElement]
	public decimal Price { get; set; }

	/// <summary>
	/// Wartość
	/// </summary>
	[XmlElement]
	public decimal Value { get; set; }

	/// <summary>
	/// Skorygowana pozycja dok.
	/// </summary>
	[XmlElement]
    public int CorrectedPositionId { get; set; }

	/// <summary>
	/// Nowa pozycja
	/// </summary>
	[XmlElement]
    public bool IsNewCorrectPosition { get; set; }

	/// <summary>
	/// Komplet
	/// </summary>
	[XmlElement]
	public bool IsSet { get; set; }

	/// <summary>
	/// Element kompletu
	/// </summary>
	[XmlElement]
	public bool IsElementOfSet { get; set; }

	/// <summary>
	/// Blokada edycji kompletu
	/// </summary>
	[XmlElement]
    public bool NoEditOfSet { get; set; }

	/// <summary>
	/// ID Dok. z rezerw.
	/// </summary>
	[XmlIgnore]
	public int? CorrectedDocumentId { get; set; }

	/// <summary>
	/// ID Dok. z rezerw.
	/// </summary>
	[XmlElement("CorrectedDocumentId")]
	public string CorrectedDocumentId_Xml
	{
		// A null CorrectedDocumentId writes an empty element, and 5 writes "5".
		get => CorrectedDocumentId.ToString() ?? string.Empty;

		// Blank text becomes null. Other text must be a valid int in the current culture, or
		// int.Parse throws and deserialization fails.
		set => CorrectedDocumentId = string.IsNullOrWhiteSpace(value) ? null : int.Parse(value);
	}

	/// <summary>
	/// ProductIdExternal
	/// </summary>
	[XmlElement]
    public string ForeignCode { get; set; }

	/// <summary>
	/// Zaakceptowano wartość produktu
	/// </summary>
	[XmlElement]
	public bool IsApprovedProductValue { get; set; }

	/// <summary>
	/// Dostawa
	/// </summary>
	[XmlElement]
	public string DeliveryName { get; set; }

	/// <summary>
	/// IdPW
	/// </summary>
	[XmlIgnore]
	public int? DeliveryIdPW { get; set; }

	/// <summary>
	/// IdPW
	/// </summary>
	[XmlElement("DeliveryIdPW")]
	public string DeliveryIdPW_Xml
	{
		// This uses the same null-to-empty scheme as CorrectedDocumentId_Xml.
		get => DeliveryIdPW.ToString() ?? string.Empty;

		// Blank text maps to null. Otherwise int.Parse runs, and it throws on non-numeric or
		// out-of-range text.
		set => DeliveryIdPW = string.IsNullOrWhiteSpace(value) ? null : int.Parse(value);
	}

	/// <summary>
	/// IdPW
	/// </summary>
	[XmlElement("DocumentId")]
	public int WarehouseDocument { get; set; }

	/// <summary>
	/// Nowa dostawa
	/// </summary>
	[XmlElement]
	public bool IsNewDelivery { get; set; }

	/// <summary>
	/// Dostawa z podziału
	/// </summary>
	[XmlElement]
	public bool IsSplitDelivery { get; set; }

	/// <summary>
	/// Id pozycji na dok. handlowym
	/// </summary>
	[XmlElement]
	public int TradePositionId { get; set; }

	#region Technical

	/// <summary>
	/// ModificationStatus
	/// </summary>
	[XmlIgnore]
	public LorvomexEnums.ModificationStatus ModificationStatus { get; set; }

	/// <summary>
	/// ModificationStatus (wersja do serializacji atrybutu)
	/// </summary>
	[XmlAttribute("ModificationStatus")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public string _ModificationStatus
	{
		// Unlike the document's enum compatibility properties, this writes the member name rather
		// than its number. Renaming a ModificationStatus member changes the attribute text and
		// breaks reading older XML, while renumbering does not.
		get => ModificationStatus.ToString();
		// Enum.Parse here is case-sensitive and throws on an unknown name. Numeric text such as
		// "1" is accepted even if no member has that value. If the attribute is absent, the setter
		// is not called and the default value stays.
		set => ModificationStatus = Enum.Parse<LorvomexEnums.ModificationStatus>(value);
	}

	#endregion Technical

	#region Apr CompanyName=

	/// <summary>
	/// Rezerwacje
	/// </summary>
	[XmlArray("Reservations")]
	[XmlArrayItem("Reservation")]
	public List<XmlReservation> Reservations { get; set; } = new();

	#endregion Apr CompanyName=
}
