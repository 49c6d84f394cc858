using System.Xml.Serialization;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

/// <summary>
/// Powiązany dokument
/// </summary>
public class XmlRelatedDocument
{
	/// <summary>
	/// ID nagłówka dokumentu
	/// </summary>
	[XmlElement]
	public int Id { get; set; }

	/// <summary>
	/// Typ dokumentu
	/// </summary>
	[XmlElement]
	public string DocumentType { get; set; }

	/// <summary>
	/// Numer serii dokumentu
	/// </summary>
	[XmlElement("Number")]
	public string DocumentNumber { get; set; }

	/// <summary>
	/// CharacterID
	/// </summary>
	[XmlElement("CharacterId")]
	public LorvomexEnums.DocumentCharacter Character { get; set; }

	/// <summary>
	/// InBuffer
	/// </summary>
	[XmlElement("InBuffer")]
	public bool IsBuffer { get; set; }
}
