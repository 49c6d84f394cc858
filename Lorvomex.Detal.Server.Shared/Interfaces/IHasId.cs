/*
 * Contract for types that expose a read-only integer Id through a getter.
 */
namespace Lorvomex.Detal.Server.Shared.Interfaces
{
    public interface IHasId
    {
        int Id { get; }
    }
}
