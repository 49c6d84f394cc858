/*
 * Contract for types that expose a read-only Pesel string through a getter.
 */
namespace Lorvomex.Detal.Server.Shared.Interfaces
{
    public interface IHasPesel
    {
        public string Pesel { get; }
    }
}
