/*
 * Wraps a ReaderWriterLock and hands out IndividualLock objects: each acquire call waits with no
 * timeout (-1) until the lock is held, and disposing the returned object releases the matching
 * reader or writer lock, suiting a using block.
 */
using System.Threading;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    public class DeferingReaderWriterLock
    {
        internal readonly ReaderWriterLock m_readerWriterLock;

        public DeferingReaderWriterLock()
        {
            m_readerWriterLock = new ReaderWriterLock();
        }

        public IndividualLock AcquireReadLock()
        {
            return new IndividualLock(
                () => m_readerWriterLock.AcquireReaderLock(-1),
                () => m_readerWriterLock.ReleaseReaderLock()
            );
        }

        public IndividualLock AcquireWriteLock()
        {
            return new IndividualLock(
                () => m_readerWriterLock.AcquireWriterLock(-1),
                () => m_readerWriterLock.ReleaseWriterLock()
            );                
        }
    }
}
