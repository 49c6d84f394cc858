/*
 * XmlSerializer mapping for the Contractor root element that the factory builds and the repository
 * serializes for stored procedures. Enum values are stored as integers: each enum property is
 * excluded with XmlIgnore and paired with an int property that casts in both directions, so the
 * XML holds numeric values under element names ending in Id.
 */
using System.Xml.Serialization;
using WKB = Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Contractors.Metadata;

public class Contractor
{
    [XmlElement("MarkerId")]
    public int Marker { get; set; }

    [XmlIgnore]
    public WKB.LorvomexEnums.ContractorKindType ContractorKind { get; set; }

    /// <summary>
    /// The setter cast accepts any int, including values with no named member of
    /// ContractorKindType, because no range check is made. For example, 3 in ContractorKindId gives
    /// ContractorKind equal to (ContractorKindType)3.
    /// </summary>
    [XmlElement("ContractorKindId")]
    public int ContractorKindInt
    {
        get => (int)ContractorKind;
        set => ContractorKind = (WKB.LorvomexEnums.ContractorKindType)value;
    }

    [XmlElement("CatalogId")]
    public int Catalog { get; set; }

    [XmlElement("Guid")]
    public Guid Guid { get; set; }

    [XmlElement("Id")]
    public int Id { get; set; }

    [XmlElement("Subject")]
    public string Subject { get; set; }

    /// <summary>
    /// Code is written and read as Shortcut, and raw XDocument edits must use that name.
    /// </summary>
    [XmlElement("Shortcut")]
    public string Code { get; set; }

    [XmlElement("Name")]
    public string Name { get; set; }

    [XmlElement("FirstName")]
    public string Firstname { get; set; }

    [XmlElement("SurName")]
    public string Surname { get; set; }

    [XmlElement("Nip")]
    public string Nip { get; set; }

    [XmlElement("Regon")]
    public string Regon { get; set; }

    [XmlElement("Pesel")]
    public string Pesel { get; set; }

    [XmlElement("VIES")]
    public bool VIES { get; set; }

    [XmlElement("VatPayerActive")]
    public bool VatPayerActive { get; set; }

    [XmlElement("MainAddress")]
    public Address MainAddress { get; set; }

    /// <summary>
    /// The element name must match exactly as written here, CorespondenceAddress, because
    /// XmlSerializer matches element names by exact spelling and case.
    /// </summary>
    [XmlElement("CorespondenceAddress")]
    public Address CorespondenceAddress { get; set; }

    [XmlElement("ContactPerson")]
    public Person ContactPerson { get; set; }

    /// <summary>
    /// Stored under PayRegistryId, not under the property name.
    /// </summary>
    [XmlElement("PayRegistryId")]
    public int PaymentRegistry { get; set; }

    [XmlElement("PaymentFormId")]
    public int PaymentForm { get; set; }

    [XmlIgnore]
    public WKB.LorvomexEnums.PriceKind PriceKind { get; set; }

    /// <summary>
    /// PriceKind is stored under SaleKindId, so the factory's default sk1 is written as its numeric
    /// value.
    /// </summary>
    [XmlElement("SaleKindId")]
    public int PriceKindInt
    {
        get => (int)PriceKind;
        set => PriceKind = (WKB.LorvomexEnums.PriceKind)value;
    }

    [XmlIgnore]
    public WKB.LorvomexEnums.SalePriceType PriceType { get; set; }

    [XmlElement("PriceTypeId")]
    public int PriceTypeInt
    {
        get => (int)PriceType;
        set => PriceType = (WKB.LorvomexEnums.SalePriceType)value;
    }

    [XmlElement("DiscountPercent")]
    public int DiscountPercent { get; set; }

    [XmlElement("IsLimitActive")]
    public bool IsLimitActive { get; set; }

    [XmlElement("LimitValue")]
    public int LimitValue { get; set; }

    [XmlElement("LimitCurrency")]
    public string LimitCurrency { get; set; }

    [XmlElement("PriceNegotiation")]
    public bool PriceNegotiation { get; set; }

    [XmlElement("Status")]
    public string Status { get; set; }

    [XmlElement("IdFk")]
    public int IdFk { get; set; }

    [XmlElement("PositionFk")]
    public int PositionFk { get; set; }

    /// <summary>
    /// When this is null, XmlSerializer leaves the element out of the output.
    /// </summary>
    [XmlElement("ContractorsGroupPermissions")]
    public ContractorsGroupPermissions? ContractorsGroupPermissions { get; set; }
}
