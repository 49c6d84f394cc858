/*
 * XmlSerializer mapping for one address element in the contractor XML; each property is a child
 * element named by its XmlElement attribute.
 */
using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Contractors.Metadata;

public class Address
{
    [XmlElement("Guid")]
    public Guid Guid { get; set; }

    [XmlElement("Id")]
    public int Id { get; set; }

    [XmlElement("Name")]
    public string Name { get; set; }

    [XmlElement("Street")]
    public string Street { get; set; }

    [XmlElement("HouseNo")]
    public string HouseNo { get; set; }

    [XmlElement("ApartmentNo")]
    public string ApartmentNo { get; set; }

    /// <summary>
    /// The element name differs from the property name here and for the next two properties, and
    /// Update writes those element names directly.
    /// </summary>
    [XmlElement("Place")]
    public string City { get; set; }

    [XmlElement("PostalCode")]
    public string PostCode { get; set; }

    [XmlElement("Post")]
    public string PostOffice { get; set; }

    [XmlElement("Province")]
    public string Province { get; set; }

    [XmlElement("Country")]
    public string Country { get; set; }

    [XmlElement("FullAddress")]
    public string FullAddress { get; set; }
}
