/*
 * Wraps a byte-array cookie and hands it to WorkCompleted subscribers when the work is closed.
 * Close raises the event with the cookie, then marks the instance closed and drops the cookie.
 * Dispose calls Close first if that has not happened yet, so subscribers hear once whether the
 * caller closes and then disposes, or only disposes.
 */
namespace Lorvomex.Detal.DataAccess.Abstractions
{
    public delegate void HmAppWorkCompletedDelegate(byte[] cookie);

    public interface IHmAppWork : IDisposable
    {
        event HmAppWorkCompletedDelegate WorkCompleted;

        void Close();
    }

    public class HmAppWork : IHmAppWork
    {
        private byte[] cookie;
        private bool isClosed;
        private bool _disposed;

        public event HmAppWorkCompletedDelegate? WorkCompleted;

        public HmAppWork(byte[] cookie)
        {
            this.cookie = cookie;
        }

        public void Close()
        {
            WorkCompleted?.Invoke(cookie);

            isClosed = true;
            cookie = null;
        }

        ~HmAppWork()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// From the finalizer (disposing false) no event is raised and only the disposed flag is
        /// set; that flag makes repeated Dispose calls return at once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (!isClosed)
                {
                    Close();
                }

                cookie = null;
            }

            _disposed = true;
        }
    }
}
