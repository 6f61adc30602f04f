/*
 * Wraps a ReaderWriterLock so that reader or writer access is taken as a disposable
 * IndividualLock, which releases that access on Dispose and fits a using block.
 */
using System.Threading;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    /// <summary>
    /// A ReaderWriterLock that hands out locks which are released again when disposed.
    /// </summary>
    /// <remarks>Note that creating ReaderWriterLocks to wrap other ReaderWriterLocks should not be done often!</remarks>
    public class DeferingReaderWriterLock
    {
        public DeferingReaderWriterLock()
        {
            ReaderWriterLock = new ReaderWriterLock();
        }

        /// <summary>
        /// The underlying ReaderWriterLock.
        /// </summary>
        internal ReaderWriterLock ReaderWriterLock { get; }

        /// <summary>
        /// Obtains a reader lock that when disposed, restores the lock to it's previous state.
        /// </summary>
        /// <returns></returns>
        public IndividualLock AcquireReadLock()
        {
            // The -1 timeout waits indefinitely, so the reader lock is already held when this
            // returns; disposing the result calls ReleaseReaderLock on the same lock.
            return new IndividualLock(() => ReaderWriterLock.AcquireReaderLock(-1), () => ReaderWriterLock.ReleaseReaderLock());
        }

        /// <summary>
        /// Obtains a writer lock that when disposed, restores the lock to it's previous state.
        /// </summary>
        /// <returns></returns>
        public IndividualLock AcquireWriteLock()
        {
            // Writer access keeps out all readers and other writers until the returned lock is
            // disposed.
            return new IndividualLock(() => ReaderWriterLock.AcquireWriterLock(-1), () => ReaderWriterLock.ReleaseWriterLock());
        }
    }
}
