using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

/// <summary>
/// Kontrahent
/// </summary>
public class XmlContractor
{
    /// <summary>
    /// Nazwa
    /// </summary>
    [XmlElement]
    public string Name { get; set; }

    /// <summary>
    /// Nip
    /// </summary>
    [XmlElement("NIP")]
    public string Nip { get; set; }
	
	/// <summary>
	/// Adres
	/// </summary>
	[XmlElement]
	public XmlAddress Address { get; set; }
}
