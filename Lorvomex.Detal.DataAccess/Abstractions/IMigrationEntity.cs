/*
 * Empty marker interface; it declares no members for implementers.
 */
namespace Lorvomex.Detal.DataAccess.Abstractions;

public interface IMigrationEntity
{
}
