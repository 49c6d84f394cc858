/*
 * Plain data shape for a postal address that XmlSerializer reads and writes as child elements,
 * with every text field starting as an empty string rather than null.
 */
using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Sales.Metadata
{
    public class XmlAddress
    {
        [XmlElement]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The XML element is PostalCode, not PostCode.
        /// </summary>
        [XmlElement("PostalCode")]
        public string PostCode { get; set; } = string.Empty;

        [XmlElement]
        public string Place { get; set; } = string.Empty;

        [XmlElement]
        public string Street { get; set; } = string.Empty;

        [XmlElement]
        public string HouseNo { get; set; } = string.Empty;

        [XmlElement]
        public string ApartmentNo { get; set; } = string.Empty;

        [XmlElement]
        public string Country { get; set; } = string.Empty;
    }

}
