using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Lorvomex.Detal.Server.Shared.WellKnown;


namespace Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

/// <summary>
/// Dokument magazynowy
/// </summary>
[XmlRoot("InventoryDocument")]
public class XmlWarehouseDocument
{
    /// <summary>
    /// ID dokumentu
    /// </summary>
    [XmlElement]
    public int Id { get; set; }

    /// <summary>
    /// GUID dokumentu
    /// </summary>
    [XmlElement]
    public Guid? Guid { get; set; }

    /// <summary>
    /// Numer dokumentu
    /// </summary>
    [XmlElement]
    public string DocumentNumber { get; set; }

    /// <summary>
    /// Nazwa dokumentu
    /// </summary>
    [XmlElement("Name")]
    public string DocumentName { get; set; }

    /// <summary>
    /// Data wystawienia
    /// </summary>
    [XmlElement]
    public DateTime IssueDate { get; set; }

    /// <summary>
    /// Data operacji
    /// </summary>
    [XmlElement]
    public DateTime OperationDate { get; set; }

    /// <summary>
    /// Uwagi do operacji
    /// </summary>
    [XmlElement]
    public string Description { get; set; }

    /// <summary>
    /// Przyczyna korekty
    /// </summary>
    [XmlElement]
    public string CorrectionCause { get; set; }

    /// <summary>
    /// Osoba przyjmująca
    /// </summary>
    [XmlElement("RecipientPerson")]
    public string ReceivedBy { get; set; }

    /// <summary>
    /// Typ dokumentu
    /// </summary>
    [XmlIgnore]
    public LorvomexEnums.DocumentCharacter Character { get; set; }

    /// <summary>
    /// Skrót typu dokumentu
    /// </summary>
    [XmlElement("DocumentTypeShortcut")]
    public string DocumentType { get; set; }

    /// <summary>
    /// Symbol serii dokumentu
    /// </summary>
    [XmlElement("DocumentNumerationShortcut")]
    public string DocumentSerie { get; set; }

    /// <summary>
    /// Numer w serii dokumentu
    /// </summary>
    [XmlElement("SeriesNo")]
    public int NumberInSerie { get; set; }

    /// <summary>
    /// Rodzaj
    /// </summary>
    [XmlElement]
    public int KindId { get; set; }

    /// <summary>
    /// ID słownika
    /// </summary>
    [XmlElement]
    public int CatalogId { get; set; }

    /// <summary>
    /// Znacznik
    /// </summary>
    [XmlElement]
    public short Marker { get; set; }

    /// <summary>
    /// Czy wystawiony
    /// </summary>
    [XmlElement]
    public bool IsIssued { get; set; }

    /// <summary>
    /// Status dokumentu
    /// </summary>
    [XmlElement]
    public short DocumentStatus { get; set; }

    /// <summary>
    /// Opis statusu dokumentu
    /// </summary>
    [XmlElement]
    public string DocumentStatusDescription { get; set; }

    /// <summary>
    /// HM Importowany
    /// </summary>
    [XmlElement("HmImported")]
    public bool IsHmImported { get; set; }

    /// <summary>
    /// Archiwizacja
    /// </summary>
    [XmlElement("Archived")]
    public bool IsArchiveImported { get; set; }

    /// <summary>
    /// FK Exportowany
    /// </summary>
    [XmlElement("FkExported")]
    public bool IsFkExported { get; set; }

    /// <summary>
    /// Zamówienie obce
    /// </summary>
    [XmlElement("IsCreatedFromForeignOrder")]
    public bool IsFromOrder { get; set; }

    /// <summary>
    /// Anulowany
    /// </summary>
    [XmlElement("Canceled")]
    public bool IsCanceled { get; set; }

    /// <summary>
    /// Czy aktywny
    /// </summary>
    [XmlElement]
    public bool IsActive { get; set; }

    /// <summary>
    /// Status migracji dokumentu
    /// </summary>
    [XmlIgnore]
    public LorvomexEnums.DocumentMigrationStatus MigrationStatus { get; set; }

    /// <summary>
    /// ID Kontrahenta
    /// </summary>
    [XmlIgnore]
    public int? ContractorId { get; set; }

	/// <summary>
	/// ID Kontrahenta
	/// </summary>
	[XmlElement("ContractorId")]
	public string ContractorId_Xml
	{
		// A null ContractorId formats as an empty string, so the element is still written, but
		// empty. A value of 42 is written as "42".
		get => ContractorId.ToString() ?? string.Empty;

		// Null, empty or whitespace-only text reads back as null, so an empty element round-trips
		// to null. Other text goes through int.Parse with the current culture. It throws on
		// non-numeric text or on values outside the int range, such as "2147483648", and that
		// fails the whole deserialization.
		set => ContractorId = string.IsNullOrWhiteSpace(value) ? null : int.Parse(value);
	}

    /// <summary>
    /// Rachunki / wzorzec magazynowy
    /// </summary>
    [XmlElement]
    public string AccountingPattern { get; set; }

    /// <summary>
    /// ID Wystawiającego
    /// </summary>
    [XmlElement]
    public int IssuerId { get; set; }

    /// <summary>
    /// ID Działu
    /// </summary>
    [XmlElement]
    public int DepartmentId { get; set; }

    /// <summary>
    /// Wartość
    /// </summary>
    [XmlElement]
    public decimal Value { get; set; }

    /// <summary>
    /// Rozliczenie inwentaryzacji
    /// </summary>
    [XmlElement]
    public int InventorySettlementStatus { get; set; }

    /// <summary>
    /// Notatka
    /// </summary>
    [XmlElement("NoticeText")]
    public string Note { get; set; }

    /// <summary>
    /// Typ rezerwacji
    /// </summary>
    [XmlIgnore]
    public LorvomexEnums.DocumentReservationType ReservationType { get; set; }

    /// <summary>
    /// Publikacja PW w buforze lub próbie analizy
    /// </summary>
    [XmlIgnore]
    public LorvomexEnums.PublishWarehouseDocumentMode PublishWarehouseDocumentMode { get; set; }

    /// <summary>
    /// JPK rodzaj
    /// </summary>
    [XmlIgnore]
    public LorvomexEnums.JpkKind Jpk { get; set; }

    /// <summary>
    /// wg metody ewidencji
    /// </summary>
    [XmlIgnore]
    public LorvomexEnums.RegisterMethod RegisterMethod { get; set; }

    /// <summary>
    /// Liczba dokumentów seriowych w danym dziale
    /// </summary>
    [XmlElement]
    public int DepartmentInSeries { get; set; }

    /// <summary>
    /// Numer okresu
    /// </summary>
    [XmlElement]
    public int Period { get; set; }

    /// <summary>
    /// Skorygowany dok.
    /// </summary>
    [XmlIgnore]
    public int? CorrectedDocumentId { get; set; }

	/// <summary>
	/// Skorygowany dok.
	/// </summary>
	[XmlElement("CorrectedDocumentId")]
	public string CorrectedDocumentId_Xml
	{
		// Same scheme as ContractorId_Xml: null writes an empty element, and 17 writes "17".
		get => CorrectedDocumentId.ToString() ?? string.Empty;

		// Blank text maps back to null. Anything else must parse as an int, or reading the
		// document fails.
		set => CorrectedDocumentId = string.IsNullOrWhiteSpace(value) ? null : int.Parse(value);
	}

	/// <summary>
	/// Termin
	/// </summary>
	[XmlElement]
	public DateTime Deadline { get; set; }

	#region ModuleMagazyn

	/// <summary>
	/// ID Magazynu
	/// </summary>
	[XmlElement("InventoryId")]
    public int WarehouseId { get; set; }

	/// <summary>
	/// Rejestr VAT
	/// </summary>
	[XmlElement("InventoryRegister")]
    public int VatRegistry { get; set; }

	/// <summary>
	/// Zdejmuj
	/// </summary>
	[XmlElement]
    public bool IsRelease { get; set; }

	/// <summary>
	/// Kraj
	/// </summary>
	[XmlElement]
	public string Country { get; set; }

	/// <summary>
	/// Powiązanie handlowe
	/// </summary>
	[XmlElement]
	public string HasRelatedTradeDocuments { get; set; }

	/// <summary>
	/// Związany z zamówieniem obcym
	/// </summary>
	[XmlElement]
	public string RelatedToForeignOrder { get; set; }

	/// <summary>
	/// Rozliczenie kwotowe
	/// </summary>
	[XmlElement]
	public int SettlementMarker { get; set; }

	/// <summary>
	/// Rozliczenie celne
	/// </summary>
	[XmlElement]
	public int CustomSettlement { get; set; }

	/// <summary>
	/// Kontrahent
	/// </summary>
	[XmlElement("ContractorData")]
	public XmlContractor Contractor { get; set; }

	/// <summary>
	/// Powiązane transakcyjne dok sprz
	/// </summary>
	[XmlArray("DocumentPositions")]
	[XmlArrayItem("InventoryPosition")]
	public List<XmlWarehouseDocumentPosition> Positions { get; set; }

	#endregion ModuleMagazyn

	#region Backward compatibility

	/// <summary>
	/// BaseType (wstecz kompatybilność)
	/// </summary>
	[XmlElement("BaseType")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public int _Character
	{
		// Character itself is excluded from XML, so this property carries it under the element
		// name BaseType as its underlying integer. Renumbering DocumentCharacter members therefore
		// changes what is written and read, while renaming them does not.
		get => (int)Character;
		// The cast does no validation: any integer is accepted and kept, even one with no matching
		// DocumentCharacter member.
		set => Character = (LorvomexEnums.DocumentCharacter)value;
	}

	/// <summary>
	/// MigrationStatus (wstecz kompatybilność)
	/// </summary>
	[XmlElement("MigrationStatus")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public int _MigrationStatus
	{
		// MigrationStatus is written as its numeric value, so the enum's numbers, not its names,
		// are the stored format.
		get => (int)MigrationStatus;
		// This is an unchecked cast, so an unknown number is stored as is rather than rejected.
		set => MigrationStatus = (LorvomexEnums.DocumentMigrationStatus)value;
	}

	/// <summary>
	/// ReservationType (wstecz kompatybilność)
	/// </summary>
	[XmlElement("ReservationType")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public int _ReservationType
	{
		// ReservationType travels as its integer value under an element of the same name.
		get => (int)ReservationType;
		// Any integer is accepted without checking it against DocumentReservationType.
		set => ReservationType = (LorvomexEnums.DocumentReservationType)value;
	}

	/// <summary>
	/// PublishWarehouseDocumentMode (wstecz kompatybilność)
	/// </summary>
	[XmlElement("PublishInventoryDocumentMode")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public int _PublishWarehouseDocumentMode
	{
		// The XML element is PublishInventoryDocumentMode, which differs from the property name.
		// The value is the enum's integer.
		get => (int)PublishWarehouseDocumentMode;
		// This is an unchecked cast, as for the other compatibility properties, so undefined
		// numbers are kept.
		set => PublishWarehouseDocumentMode = (LorvomexEnums.PublishWarehouseDocumentMode)value;
	}

	/// <summary>
	/// Jpk (wstecz kompatybilność)
	/// </summary>
	[XmlElement("JPK")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public int _Jpk
	{
		// Jpk is written under the element JPK as its integer value.
		get => (int)Jpk;
		// There is no range check, so undefined JpkKind numbers survive the round trip.
		set => Jpk = (LorvomexEnums.JpkKind)value;
	}

	/// <summary>
	/// RegisterMethod (wstecz kompatybilność)
	/// </summary>
	[XmlElement("RegisterMethod")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public int _RegisterMethod
	{
		// RegisterMethod is stored as its integer value, so renumbering the enum changes the
		// stored data.
		get => (int)RegisterMethod;
		// Any integer is accepted, whether or not it is defined.
		set => RegisterMethod = (LorvomexEnums.RegisterMethod)value;
	}

	#endregion Backward compatibility

	#region Technical

	/// <summary>
	/// Wirtualny
	/// </summary>
	[XmlElement("TypeExternal")]
    public int TypeExternal { get; set; } = 2;

	#endregion Technical

	#region ModuleSPK

	/// <summary>
	/// ID boczny
	/// </summary>
	[XmlElement("IdExternal")]
    public string IdExternal { get; set; } = string.Empty;

	/// <summary>
	/// Drugi ID boczny
	/// </summary>
	[XmlElement("Id2External")]
    public string Id2External { get; set; } = string.Empty;

	#endregion ModuleSPK
}
