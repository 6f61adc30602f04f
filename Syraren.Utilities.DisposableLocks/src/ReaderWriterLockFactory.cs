/*
 * Hands out writer access to one ReaderWriterLockSlim as a disposable token, so that a using
 * block takes the lock and releases it on leaving; a writer holds it alone. The lock allows
 * recursion, so a thread that holds it (for example while raising an event inside the lock) can
 * take it again. Each token releases once, on the thread that took it.
 */
namespace Syraren.Utilities.DisposableLocks
{
    public class ReaderWriterLockFactory : IDisposable
    {
        #region Fields

        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        #endregion

        #region Methods

        /// <summary>
        /// Blocks until exclusive (writer) access is granted; disposing the result releases it.
        /// </summary>
        public IDisposable WriteLock()
        {
            m_lock.EnterWriteLock();
            return new Token(m_lock.ExitWriteLock);
        }

        public void Dispose()
        {
            m_lock.Dispose();
        }

        #endregion

        #region Nested Types

        private sealed class Token(Action release) : IDisposable
        {
            private Action m_release = release;

            public void Dispose()
            {
                Interlocked.Exchange(ref m_release, null)?.Invoke();
            }
        }

        #endregion
    }
}
