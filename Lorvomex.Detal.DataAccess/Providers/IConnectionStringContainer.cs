/*
 * Named store of connection strings with overwrite (AddOrUpdate), add-if-absent (TryAdd) and
 * lookup (TryGet) operations.
 */
namespace Lorvomex.Detal.DataAccess.Providers
{
    public interface IConnectionStringContainer
    {
        IDictionary<string, string> ConnectionStrings { get; }

        void AddOrUpdate(string name, string connectionString);
        bool TryAdd(string name, string connectionString);
        bool TryGet(string name, out string connectionString);
    }
}
