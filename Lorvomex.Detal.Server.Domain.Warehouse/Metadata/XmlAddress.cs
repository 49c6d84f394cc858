using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

/// <summary>
/// Adres
/// </summary>
public class XmlAddress
{
    /// <summary>
    /// Nazwa
    /// </summary>
    [XmlElement]
    public string Name { get; set; }

    /// <summary>
    /// Kod pocztowy
    /// </summary>
    [XmlElement("PostalCode")]
    public string PostCode { get; set; }

    /// <summary>
    /// Miasto
    /// </summary>
    [XmlElement]
    public string Place { get; set; }

    /// <summary>
    /// Ulica
    /// </summary>
    [XmlElement]
    public string Street { get; set; }

    /// <summary>
    /// Nr domu
    /// </summary>
    [XmlElement]
    public string HouseNo { get; set; }

    /// <summary>
    /// Nr mieszkania
    /// </summary>
    [XmlElement]
    public string ApartmentNo { get; set; }

    /// <summary>
    /// Kraj
    /// </summary>
    [XmlElement]
    public string Country { get; set; }
}
