/*
 * Maps a whole sale document to and from XML under the root element SaleDocument, in the form read
 * from and sent to the stored procedures in SaleDocumentRepository. Many properties carry
 * XmlElement names that differ from the C# name, so the XML contract is the attribute text, not
 * the property name. Every enum-typed property is marked XmlIgnore and has an int mirror property
 * at the end of the class that XmlSerializer handles instead, so enum values travel as plain
 * integers. Buyer and recipient details, positions and related documents are nested as
 * XmlContractor, XmlSalePosition and XmlRelatedDocument elements.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Metadata
{
    /// <summary>
    /// XmlSerializer only accepts input whose root element is SaleDocument, and
    /// NormalizeXmlForDeserialization looks for ReceiptNumber as a direct child of that root.
    /// </summary>
    [XmlRoot("SaleDocument")]
    public class XmlSaleDocument
    {
        [XmlElement]
        public int Id { get; set; }

        [XmlElement]
        public Guid? Guid { get; set; }

        [XmlElement]
        public DateTime IssueDate { get; set; }

        [XmlElement]
        public DateTime OperationDate { get; set; }

        /// <summary>
        /// Not serialized directly; its value goes out and comes back through _Character as the
        /// BaseType element.
        /// </summary>
        [XmlIgnore]
        public DocumentCharacter Character { get; set; }

        [XmlElement]
        public string DocumentNumber { get; set; } = string.Empty;

        /// <summary>
        /// The XML element is SeriesNo; DocumentName and ReceivedBy below likewise use element
        /// names (Name, RecipientPerson) that differ from the property.
        /// </summary>
        [XmlElement("SeriesNo")]
        public int NumberInSerie { get; set; }

        [XmlElement("Name")]
        public string DocumentName { get; set; } = string.Empty;

        [XmlElement]
        public string Description { get; set; } = string.Empty;

        [XmlElement("RecipientPerson")]
        public string ReceivedBy { get; set; } = string.Empty;

        [XmlElement]
        public int KindId { get; set; }

        /// <summary>
        /// DocumentType and DocumentSerie hold shortcut strings, stored in elements named
        /// DocumentTypeShortcut and DocumentNumerationShortcut.
        /// </summary>
        [XmlElement("DocumentTypeShortcut")]
        public string DocumentType { get; set; } = string.Empty;

        [XmlElement("DocumentNumerationShortcut")]
        public string DocumentSerie { get; set; } = string.Empty;

        [XmlElement]
        public int CatalogId { get; set; }

        [XmlElement]
        public short Marker { get; set; }

        [XmlElement]
        public bool IsIssued { get; set; }

        [XmlElement]
        public short DocumentStatus { get; set; }

        [XmlElement]
        public string DocumentStatusDescription { get; set; } = string.Empty;

        /// <summary>
        /// The flags from here to IsCanceled are written under names without the Is prefix, such as
        /// HmImported and Canceled, and IsArchiveImported maps to Archived.
        /// </summary>
        [XmlElement("HmImported")]
        public bool IsHmImported { get; set; }

        [XmlElement("Archived")]
        public bool IsArchiveImported { get; set; }

        [XmlElement("FkExported")]
        public bool IsFkExported { get; set; }

        [XmlElement("ForeignOrder")]
        public bool IsFromOrder { get; set; }

        [XmlElement("Canceled")]
        public bool IsCanceled { get; set; }

        [XmlElement]
        public bool IsActive { get; set; }

        /// <summary>
        /// Serialized through _MigrationStatus as an integer MigrationStatus element.
        /// </summary>
        [XmlIgnore]
        public DocumentMigrationStatus MigrationStatus { get; set; }

        /// <summary>
        /// The buyer id is written as ContractorId and the recipient id as ReceiverId; both are
        /// int? so either may have no value.
        /// </summary>
        [XmlElement("ContractorId")]
        public int? BuyerId { get; set; }

        [XmlElement]
        public int IssuerId { get; set; }

        [XmlElement("ReceiverId")]
        public int? RecipientId { get; set; }

        [XmlElement]
        public int DepartmentId { get; set; }

        [XmlElement("PayRegistryId")]
        public int PaymentRegistryId { get; set; }

        [XmlElement("PaymentFormClientId")]
        public int PaymentFormId { get; set; }

        [XmlElement("PaymentDeadline")]
        public DateTime MaturityDate { get; set; }

        [XmlElement]
        public string AccountingPattern { get; set; } = string.Empty;

        /// <summary>
        /// The net value element is just Value, while VAT and gross keep their own names; the three
        /// PLN properties below use element names ending in PLN.
        /// </summary>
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
        /// This and the other ignored enum properties below (CalculateVatMethod, PriceType,
        /// ReservationType, FiscalizationState, PublishWarehouseDocumentMode, Jpk, RegisterMethod,
        /// CashSettled) each round-trip through an int mirror at the end of the class.
        /// </summary>
        [XmlIgnore]
        public PriceKind PriceKind { get; set; }

        [XmlElement]
        public string Currency { get; set; } = string.Empty;

        [XmlElement("ExchangeRateVAT")]
        public decimal? CurrencyRateVat { get; set; }

        [XmlElement("ExchangeRatePIT")]
        public decimal? CurrencyRatePit { get; set; }

        [XmlIgnore]
        public CalculateVatMethod CalculateVatMethod { get; set; }

        [XmlElement]
        public short InventorySettlementStatus { get; set; }

        [XmlElement("NoticeText")]
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// The XML element for this value is PriceTypeId, not PriceType.
        /// </summary>
        [XmlIgnore]
        public SalePriceType PriceType { get; set; }

        [XmlElement]
        public decimal Discount { get; set; }

        [XmlIgnore]
        public DocumentReservationType ReservationType { get; set; }

        [XmlIgnore]
        public FiscalizationState FiscalizationState { get; set; }

        /// <summary>
        /// Its mirror writes PublishInventoryDocumentMode, so the element name says Inventory where
        /// the property says Warehouse.
        /// </summary>
        [XmlIgnore]
        public PublishWarehouseDocumentMode PublishWarehouseDocumentMode { get; set; }

        /// <summary>
        /// Written as UniqueCashBoxNumber; FiscalNumber below is written as ReceiptNumber.
        /// </summary>
        [XmlElement("UniqueCashBoxNumber")]
        public string FiscalPrinterNumber { get; set; } = string.Empty;

        /// <summary>
        /// Nullable because SaleDocumentRepository removes a blank ReceiptNumber element before
        /// deserialization, which leaves this property null instead of failing to parse an empty
        /// string as an int.
        /// </summary>
        [XmlElement("ReceiptNumber")]
        public int? FiscalNumber { get; set; }

        /// <summary>
        /// The Jpk enum goes out as the integer JPK element, while the separate string Jpk_V7 below
        /// is written as JPK_V7.
        /// </summary>
        [XmlIgnore]
        public JpkKind Jpk { get; set; }

        [XmlElement("JPK_V7")]
        public string Jpk_V7 { get; set; } = string.Empty;

        [XmlIgnore]
        public RegisterMethod RegisterMethod { get; set; }

        [XmlElement("SplitPayment")]
        public bool IsSplitPayment { get; set; }

        [XmlElement("ZeroVatRate")]
        public bool IsZeroVatRate { get; set; }

        [XmlElement]
        public DateTime? InRegisterDate { get; set; }

        /// <summary>
        /// An int written under the element name SaleRegister.
        /// </summary>
        [XmlElement("SaleRegister")]
        public int VatRegistry { get; set; }

        [XmlIgnore]
        public CashSettledStatus CashSettled { get; set; }

        [XmlElement]
        public int DepartmentInSeries { get; set; }

        [XmlElement]
        public int Period { get; set; }

        [XmlElement]
        public int? CorrectedDocumentId { get; set; }

        [XmlElement]
        public string CorrectionCause { get; set; } = string.Empty;

        [XmlElement]
        public bool IsOssProcedure { get; set; }

        [XmlElement]
        public int? OssShippingCountryId { get; set; }

        [XmlElement]
        public int? OssDeliveryCountryId { get; set; }

        /// <summary>
        /// Nested contractor data is written as ContractorData for the buyer and ReceiverData for
        /// the recipient; neither property gets a default object, so both start null until set.
        /// </summary>
        [XmlElement("ContractorData")]
        public XmlContractor Buyer { get; set; }

        [XmlElement("ReceiverData")]
        public XmlContractor Recipient { get; set; }

        [XmlElement("IsNonPayerContractorDocument")]
        public bool IsNonPayerContractorDocument { get; set; }

        [XmlElement("NonPayerContractorId")]
        public int? NonPayerContractorId { get; set; }

        [XmlElement("NonPayerContractorAddressId")]
        public int? NonPayerContractorAddressId { get; set; }

        [XmlElement]
        public bool IsSmeProcedure { get; set; }

        [XmlElement]
        public bool IsCorrection { get; set; }

        [XmlElement]
        public bool CreatedFromReceipt { get; set; }

        /// <summary>
        /// Starts at 2 when a document is built in code, and XmlSerializer leaves that value in
        /// place if the input XML has no TypeExternal element.
        /// </summary>
        [XmlElement("TypeExternal")]
        public int TypeExternal { get; set; } = 2;

        [XmlElement("IdExternal")]
        public string IdExternal { get; set; } = string.Empty;

        [XmlElement("Id2External")]
        public string Id2External { get; set; } = string.Empty;

        /// <summary>
        /// Positions are wrapped in a DocumentPositions element with one SalePosition child each;
        /// RelatedDocuments below follows the same pattern with RelatedDocument items.
        /// </summary>
        [XmlArray("DocumentPositions")]
        [XmlArrayItem("SalePosition")]
        public List<XmlSalePosition>? Positions { get; set; }

        [XmlArray("RelatedDocuments")]
        [XmlArrayItem("RelatedDocument")]
        public List<XmlRelatedDocument>? RelatedDocuments { get; set; }

        // Legacy-hidden mirrors only. Keep XML output V1-compatible.

        [XmlElement("BaseType")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _Character { get => (int)Character; set => Character = (DocumentCharacter)value; }

        /// <summary>
        /// Each mirror from here on casts the enum to int on write and back on read; the cast does
        /// not validate, so an integer with no matching enum member is kept as it is.
        /// </summary>
        [XmlElement("MigrationStatus")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _MigrationStatus { get => (int)MigrationStatus; set => MigrationStatus = (DocumentMigrationStatus)value; }

        [XmlElement("PriceKind")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _PriceKind { get => (int)PriceKind; set => PriceKind = (PriceKind)value; }

        [XmlElement("CalculateVatMethod")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _CalculateVatMethod { get => (int)CalculateVatMethod; set => CalculateVatMethod = (CalculateVatMethod)value; }

        [XmlElement("PriceTypeId")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _PriceType { get => (int)PriceType; set => PriceType = (SalePriceType)value; }

        [XmlElement("ReservationType")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _ReservationType { get => (int)ReservationType; set => ReservationType = (DocumentReservationType)value; }

        [XmlElement("FiscalizationState")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _FiscalizationState { get => (int)FiscalizationState; set => FiscalizationState = (FiscalizationState)value; }

        [XmlElement("PublishInventoryDocumentMode")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _PublishWarehouseDocumentMode { get => (int)PublishWarehouseDocumentMode; set => PublishWarehouseDocumentMode = (PublishWarehouseDocumentMode)value; }

        [XmlElement("JPK")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _Jpk { get => (int)Jpk; set => Jpk = (JpkKind)value; }

        [XmlElement("RegisterMethod")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _RegisterMethod { get => (int)RegisterMethod; set => RegisterMethod = (RegisterMethod)value; }

        [XmlElement("CashSettled")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _CashSettled { get => (int)CashSettled; set => CashSettled = (CashSettledStatus)value; }
    }
}
