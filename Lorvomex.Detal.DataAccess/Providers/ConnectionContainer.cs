/*
 * Holds one SQL Server connection per instance and at most one open transaction scope on it. The
 * connection is created and opened the first time SqlConnection is read, not in the constructor.
 * BeginScope starts a transaction on that connection and wraps it in a unit of work. When that
 * unit raises WorkCompleted, CurrentScope is cleared so a new scope can begin. SqlTransaction
 * passes the current scope's transaction, or null, to commands. Dispose rolls back and disposes
 * any open scope, then disposes the connection only if it was ever opened.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Exceptions;

namespace Lorvomex.Detal.DataAccess.Providers
{
    public class ConnectionContainer : IConnectionContainer, IDisposable
    {
        /// <summary>
        /// Lazy delays the database round-trip until first use. Its default thread-safe mode runs
        /// the open at most once even when several threads read SqlConnection together.
        /// </summary>
        private readonly Lazy<SqlConnection> sqlConnection;
        /// <summary>
        /// Makes the null check and the assignment of CurrentScope in BeginScope one step, so two
        /// callers cannot both find no scope and each start a transaction.
        /// </summary>
        private readonly object xLock = new();
        private bool _disposed;

        public string ConnectionString { get; }

        public Guid Identifier { get; }

        public SqlConnection SqlConnection => sqlConnection.Value;

        /// <summary>
        /// Null while no scope is open, so commands given this value run outside any transaction.
        /// </summary>
        public SqlTransaction SqlTransaction => CurrentScope?.SqlTransaction;

        public IUnitOfWork CurrentScope { get; private set; }

        public ConnectionContainer(string connectionString)
        {
            ConnectionString = connectionString;
            Identifier = Guid.NewGuid();
            sqlConnection = new Lazy<SqlConnection>(() =>
            {
                var conn = new SqlConnection(ConnectionString);
                conn.Open();
                return conn;
            });
        }

        /// <summary>
        /// Isolation defaults to Serializable. Reading SqlConnection here opens the connection if
        /// this is its first use. A second call before the first scope completes throws instead of
        /// nesting transactions.
        /// </summary>
        public IUnitOfWork BeginScope(IsolationLevel iso = IsolationLevel.Serializable, string? transactionName = null)
        {
            lock (xLock)
            {
                if (CurrentScope is not null)
                {
                    throw new UnitOfWorkAlreadyCreatedException();
                }

                // A name of 40 characters keeps its first 32. Null or empty names are passed
                // through unchanged.
                if (!string.IsNullOrEmpty(transactionName) && transactionName.Length > 32)
                {
                    // nazwa nie może być dłuższa niż 32 znaki
                    transactionName = transactionName.Substring(0, 32);
                }

                CurrentScope = new UnitOfWork(SqlConnection.BeginTransaction(iso, transactionName));
                // The unit of work signals completion through this event, and that is the only
                // path that frees the slot for another BeginScope.
                CurrentScope.WorkCompleted += currentScope_WorkCompleted;

                return CurrentScope;
            }
        }

        /// <summary>
        /// Unsubscribes before clearing so the container keeps no link to the finished unit and a
        /// late second signal does not reach it.
        /// </summary>
        private void currentScope_WorkCompleted()
        {
            CurrentScope.WorkCompleted -= currentScope_WorkCompleted;
            CurrentScope = null;
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the instance disposed and does not touch
        /// the scope or connection, which may already be finalized.
        /// </summary>
        ~ConnectionContainer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Rolling back before disposing discards the work of a scope that was never
                // completed.
                CurrentScope?.Rollback();
                CurrentScope?.Dispose();

                // Checking IsValueCreated avoids opening a connection only to dispose it.
                if (sqlConnection.IsValueCreated)
                    sqlConnection.Value.Dispose();
            }

            _disposed = true;
        }
    }
}
