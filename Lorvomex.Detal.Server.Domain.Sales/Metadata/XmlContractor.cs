/*
 * Contractor block in the sale document XML: a name, a tax number written as the NIP element, and
 * an optional nested address.
 */
using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Sales.Metadata
{
    public class XmlContractor
    {
        [XmlElement]
        public string Name { get; set; } = string.Empty;

        [XmlElement("NIP")]
        public string Nip { get; set; } = string.Empty;

        [XmlElement]
        public XmlAddress? Address { get; set; }
    }
}
