/*
 * Collects schema names, exposed as a read-only set without duplicates.
 */
namespace Lorvomex.Detal.DataAccess.Providers
{
    public interface ISchemeContainer
    {
        IReadOnlySet<string> Schemes { get; }

        void Add(string scheme);
    }
}
