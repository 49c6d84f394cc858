/*
 * Holds one line of a sale document in a shape that XmlSerializer can read and write. Each public
 * property maps to a child element, some under names that differ from the property, and
 * ModificationStatus maps to an attribute. Two enum properties are hidden from the serializer and
 * carried by int or string proxy properties, which convert on every get and set. This keeps the
 * enums typed in code while the XML holds a number or a name. The nested reservation lists are
 * written as wrapped arrays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Xml.Serialization;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Metadata;

public class XmlSalePosition
{
	[XmlElement]
	public int Id { get; set; }

	[XmlElement]
	public int Compensation { get; set; }

	[XmlElement]
	public int NodeId { get; set; }

	[XmlElement]
	public int ParentId { get; set; }

	[XmlElement]
	public int? OrdinalNumber { get; set; }

	[XmlElement]
	public Guid Guid { get; set; }

	[XmlElement("ProductShortcut")]
	public string ProductCode { get; set; } = string.Empty;

	[XmlElement]
	public int ProductId { get; set; }

	[XmlElement]
	public string Description { get; set; } = string.Empty;

	/// <summary>
	/// Serialized as Quantity. Renaming the property leaves the XML format unchanged, but changing
	/// the string in the attribute would stop existing XML from binding to this property.
	/// </summary>
	[XmlElement("Quantity")]
	public decimal UserQuantity { get; set; }

	[XmlElement("UnitOfMeasurement")]
	public string UserUnit { get; set; } = string.Empty;

	[XmlElement("UnitQuantity")]
	public decimal QuantityPerSet { get; set; }

	[XmlElement("EvidenceQuantity")]
	public decimal RecordQuantity { get; set; }

	[XmlElement("EvidenceUnitOfMeasurement")]
	public string RecordUnit { get; set; } = string.Empty;

	///<summary>
	/// 1 - rezerwacja
	/// 2 - realizacja
	///</summary>
	[XmlElement]
	public short ReservationType { get; set; }

	[XmlElement]
	public int VatRateId { get; set; }

	[XmlElement("Price")]
	public decimal PriceNet { get; set; }

	[XmlElement]
	public decimal PriceGross { get; set; }

	[XmlElement("Value")]
	public decimal ValueNet { get; set; }

	[XmlElement]
	public decimal ValueVat { get; set; }

	[XmlElement]
	public decimal ValueGross { get; set; }

	[XmlElement("ValuePLN")]
	public decimal ValueNetPln { get; set; }

	[XmlElement("ValueVatPLN")]
	public decimal ValueVatPln { get; set; }

	[XmlElement("ValueGrossPLN")]
	public decimal ValueGrossPln { get; set; }

	/// <summary>
	/// Excluded from XML. Its value travels through _PriceType as the enum's underlying number, so
	/// setting either property changes the other.
	/// </summary>
	[XmlIgnore]
	public SalePriceType PriceType { get; set; }

	/// <summary>
	/// EditorBrowsable and Browsable hide this proxy from IntelliSense and property grids. The
	/// serializer still needs it as a public member it can read and write.
	/// </summary>
	[XmlElement("PriceTypeId")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public int _PriceType
	{
		get
		{
			return (int)this.PriceType;
		}
		// The cast accepts any int. A PriceTypeId that matches no SalePriceType member is kept as
		// that raw number instead of being rejected.
		set
		{
			this.PriceType = (SalePriceType)value;
		}
	}

	[XmlElement]
	public string CorrectedDocumentShortcut { get; set; }

	[XmlElement]
	public bool IsCorrectedPosition { get; set; }

	[XmlElement]
	public bool IsCorrectionPosition { get; set; }

	[XmlIgnore]
	public ModificationStatus ModificationStatus { get; set; }

	/// <summary>
	/// Unlike the other fields, this is written as an attribute of the position element, and it
	/// holds the enum member name rather than a number.
	/// </summary>
	[XmlAttribute("ModificationStatus")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public string _ModificationStatus
	{
		get
		{
			// ToString gives the member name, or the number as text when the value matches no
			// named member.
			return this.ModificationStatus.ToString();
		}
		set
		{
			// Enum.Parse here is case-sensitive and throws on a null, empty or unknown name, so
			// deserialization fails for such an attribute. For example, the text must match a
			// ModificationStatus member name exactly, with the same casing.
			this.ModificationStatus = Enum.Parse<ModificationStatus>(value);
		}

	}

	[XmlElement("PriceListPrice")]
	public decimal PriceListPriceNet { get; set; }

	[XmlElement]
	public decimal PriceListPriceGross { get; set; }

	[XmlElement("VatRegister")]
	public int VatRegistry { get; set; }

	[XmlElement]
	public int? CorrectedPositionId { get; set; }

	[XmlElement]
	public bool IsNewCorrectPosition { get; set; }

	[XmlElement]
	public bool IsSet { get; set; }

	[XmlElement]
	public bool IsElementOfSet { get; set; }

	[XmlElement]
	public bool NoEditOfSet { get; set; }

	/// <summary>
	/// Cena oblicona od sumy elementów (dotyczy ilościowej)
	/// </summary>
	[XmlElement]
	public bool PriceOfSetCalculatedBasedOfElements { get; set; }

	[XmlElement]
	public string AccountingPattern { get; set; } = string.Empty;

	[XmlElement]
	public bool VatUE { get; set; }

	[XmlElement]
	public bool ServiceExport { get; set; }

	/// <summary>
	/// Stawka VAT krajowa (potrzebna przy wewnątrzwspólnotowym
	/// </summary>
	[XmlElement]
	public int DomesticVatRateId { get; set; }

	/// <summary>
	/// Oryginalna cena cennikowa
	/// </summary>
	[XmlElement]
	public decimal OriginalPriceListPrice { get; set; }

	/// <summary>
	/// Oryginalna cena jednostkowa (bez upustu regulowanego) 
	/// </summary>
	[XmlElement]
	public decimal OriginalBasePrice { get; set; }

	[XmlElement("BasePricePLN")]
	public decimal BasePricePln { get; set; }

	/// <summary>
	/// Waluta, w której ustalana jest marża.
	/// Waluta pochodząca z wybranych warunków, z cennika domyślnego towaru na datę sprzedaży
	/// </summary>
	[XmlElement]
	public string OriginalPriceListPriceCurrency { get; set; } = string.Empty;

	/// <summary>
	/// Waluta, w której ustalana jest cena bazowa
	/// </summary>
	[XmlElement]
	public string OriginalBasePriceCurrency { get; set; } = string.Empty;
	
	[XmlElement]
	public int? CorrectedDocumentId { get; set; }
	
	[XmlElement("OO")]
	public bool IsOO { get; set; }
	
	[XmlElement]
	public decimal ServiceExpense { get; set; }

	[XmlElement]
	public bool IsService { get; set; }

	[XmlElement]
	public bool IsOssService { get; set; }
	
	/// <summary>
	/// Serialized as a Reservations wrapper with one Reservation element per item. The property has
	/// no initializer, so it stays null until something assigns it.
	/// </summary>
	[XmlArray("Reservations")]
	[XmlArrayItem("Reservation")]
	public List<XmlReservation> Reservations { get; set; }

	[XmlArray("ReservationsDelivery")]
	[XmlArrayItem("ReservationDelivery")]
	public List<XmlReservationDelivery> ReservationDeliveries { get; set; }

	[XmlElement("CodePKWIU")]
	public string PKWiU { get; set; } = string.Empty;

	[XmlElement]
	public string JPK_V7 { get; set; } = string.Empty;

	[XmlElement]
	public string CN { get; set; } = string.Empty;
}
