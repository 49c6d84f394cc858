/*
 * XML shape of one document linked to a sale document. XmlSerializer skips the enum Character,
 * which travels instead as an integer CharacterId element through the _Character mirror property.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Metadata
{
    public class XmlRelatedDocument
    {
        [XmlElement]
        public int Id { get; set; }

        [XmlElement]
        public int DocumentTypeId { get; set; }

        [XmlIgnore]
        public DocumentCharacter Character { get; set; }

        /// <summary>
        /// Written as InBuffer; DocumentNumber below is written as Number.
        /// </summary>
        [XmlElement("InBuffer")]
        public bool IsBuffer { get; set; }

        [XmlElement]
        public string DocumentType { get; set; } = string.Empty;

        [XmlElement("Number")]
        public string DocumentNumber { get; set; } = string.Empty;

        // Legacy-hidden mirrors only. Keep XML output V1-compatible.

        [XmlElement("CharacterId")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int _Character { get => (int)Character; set => Character = (DocumentCharacter)value; }
    }
}
