/*
 * Wraps a SqlTransaction as a unit of work whose IsOpen flag tracks whether it still needs an
 * outcome. Commit and Rollback first end the transaction, then raise WorkCompleted, then clear
 * IsOpen. Dispose rolls back a transaction that is still open and then disposes it, so a unit left
 * without an outcome is undone.
 */
using System.Data.SqlClient;

namespace Lorvomex.Detal.DataAccess.Abstractions
{
    public delegate void WorkCompletedDelegate();

    public interface IUnitOfWork : IDisposable
    {
        event WorkCompletedDelegate WorkCompleted;

        SqlTransaction SqlTransaction { get; }
        bool IsOpen { get; }

        void Commit();
        void Rollback();
    }

    public class UnitOfWork : IUnitOfWork
    {
        private bool _disposed;

        public SqlTransaction SqlTransaction { get; }

        public bool IsOpen { get; private set; }

        public event WorkCompletedDelegate? WorkCompleted;

        public UnitOfWork(SqlTransaction sqlTransaction)
        {
            SqlTransaction = sqlTransaction;

            this.IsOpen = true;
        }

        /// <summary>
        /// If SqlTransaction.Commit throws, the event is not raised and IsOpen stays true, so a
        /// later Dispose attempts a rollback.
        /// </summary>
        public void Commit()
        {
            SqlTransaction.Commit();

            WorkCompleted?.Invoke();

            this.IsOpen = false;
        }

        public void Rollback()
        {
            SqlTransaction.Rollback();

            WorkCompleted?.Invoke();

            this.IsOpen = false;
        }

        ~UnitOfWork()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path (disposing false) leaves the transaction alone; only the Dispose()
        /// path rolls back and disposes it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.SqlTransaction is not null && this.IsOpen)
                {
                    Rollback();
                }

                this.SqlTransaction?.Dispose();
            }

            _disposed = true;
        }
    }
}
