/*
 * Holds one SQL connection with its connection string and identifier, plus a current transaction
 * that may be null; BeginScope opens a unit of work, Serializable by default.
 */
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.DataAccess.Providers
{
    public interface IConnectionContainer : IDisposable
    {
        string ConnectionString { get; }
        Guid Identifier { get; }
        SqlConnection SqlConnection { get; }
        SqlTransaction? SqlTransaction { get; }

        IUnitOfWork BeginScope(IsolationLevel iso = IsolationLevel.Serializable, string? transactionName = default);
    }
}
