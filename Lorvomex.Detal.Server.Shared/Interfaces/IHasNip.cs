/*
 * Contract for types that expose a read-only Nip string through a getter.
 */
namespace Lorvomex.Detal.Server.Shared.Interfaces
{
    public interface IHasNip
    {
        public string Nip { get; }
    }
}
