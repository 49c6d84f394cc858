/*
 * Wrapper for the ContractorsGroupPermissions element, holding at most one nested
 * ContractorsGroupPermission element.
 */
using System.Xml.Serialization;

namespace Lorvomex.Detal.Server.Domain.Contractors.Metadata;

public class ContractorsGroupPermissions
{
    [XmlElement("ContractorsGroupPermission")]
    public ContractorsGroupPermission? ContractorsGroupPermission { get; set; }
}
