/*
 * Empty class; it declares no members.
 */
namespace Lorvomex.Detal.Server.Domain.Contractors.Metadata;

public class ContractorsGroupPermission
{
}
