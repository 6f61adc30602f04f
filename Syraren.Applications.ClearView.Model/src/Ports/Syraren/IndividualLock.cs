/*
 * Holds a lock from construction until Dispose: the acquire action runs immediately, and the
 * release action runs once, on the first Dispose.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    /// <summary>
    /// Used by the DeferringReaderWriterLock to allow locks that revert to previous state once Disposed.
    /// </summary>
    public class IndividualLock : IDisposable
    {
        private readonly Action m_releaseLockAction;
        private bool m_disposed;

        public IndividualLock(Action acquireLock, Action releaseLock)
        {
            // If acquiring throws, no instance is returned, so there is nothing to release.
            acquireLock();
            m_releaseLockAction = releaseLock;
        }

        #region IDisposible Implementation

        // Dispose taken from http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100).aspx
        protected virtual void Dispose(bool disposing)
        {
            // Later Dispose calls return here, so the release action never runs twice.
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                m_releaseLockAction();
            }

            // Clean up native ressources.
            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
