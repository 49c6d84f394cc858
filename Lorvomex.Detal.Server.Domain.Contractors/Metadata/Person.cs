/*
 * XmlSerializer mapping for the contact person element; each property is a child element named by
 * its attribute. Telex is stored under Tlf, and ContractorFactory.Update writes only Email and
 * Telephone1.
 */
using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Contractors.Metadata;

public class Person
{
    [XmlElement("FirstName")]
    public string Firstname { get; set; }

    [XmlElement("SurName")]
    public string Surname { get; set; }

    [XmlElement("Telephone1")]
    public string Telephone1 { get; set; }

    [XmlElement("Telephone2")]
    public string Telephone2 { get; set; }

    [XmlElement("Tlf")]
    public string Telex { get; set; }

    [XmlElement("Fax")]
    public string Fax { get; set; }

    [XmlElement("Email")]
    public string Email { get; set; }

    [XmlElement("Website")]
    public string Website { get; set; }

    [XmlElement("Facebook")]
    public string Facebook { get; set; }
}
