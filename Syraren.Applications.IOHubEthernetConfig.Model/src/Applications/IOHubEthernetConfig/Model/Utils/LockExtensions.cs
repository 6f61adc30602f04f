/*
 * Runs a delegate under a ReaderWriterLockSlim or a Lock, so callers never pair enter and exit
 * calls themselves. Exit happens in finally or through a using scope, so the lock is released even
 * when the delegate throws. The ReaderWriterLockSlim helpers skip acquiring when the current
 * thread already holds a suitable mode, which lets nested calls on one thread run without
 * re-entering.
 */
using System.Threading;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public static class LockExtensions
    {
        /// <summary>
        /// Held-state checks are per thread: a read or write lock already held by this thread is
        /// enough to read, and any other thread must enter the read lock.
        /// </summary>
        public static void DoRead(this ReaderWriterLockSlim theLock, Action action)
        {
            // Allow child threads to read if the write lock is already held
            if (theLock.IsReadLockHeld || theLock.IsWriteLockHeld)
            {
                action();
                return;
            }
            theLock.EnterReadLock();
            try
            {
                action();
            }
            finally
            {
                theLock.ExitReadLock();
            }
        }

        public static R DoRead<R>(this ReaderWriterLockSlim theLock, Func<R> func)
        {
            // Allow child threads to read if the write lock is already held
            if (theLock.IsReadLockHeld || theLock.IsWriteLockHeld)
            {
                return func();
            }
            theLock.EnterReadLock();
            try
            {
                return func();
            }
            finally
            {
                theLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Runs directly only when this thread holds the write lock and no read lock. A thread
        /// holding just a read lock reaches EnterWriteLock, which ReaderWriterLockSlim rejects, so
        /// callers must not call this from inside DoRead.
        /// </summary>
        public static void DoWrite(this ReaderWriterLockSlim theLock, Action action)
        {
            // Allow a child thread with write lock to acquire a read lock
            if (theLock.IsWriteLockHeld && !theLock.IsReadLockHeld)
            {
                action();
                return;
            }
            theLock.EnterWriteLock();
            try
            {
                action();
            }
            finally
            {
                theLock.ExitWriteLock();
            }
        }

        public static R DoWrite<R>(this ReaderWriterLockSlim theLock, Func<R> func)
        {
            // Allow a child thread with write lock to acquire a read lock
            if (theLock.IsWriteLockHeld && !theLock.IsReadLockHeld)
            {
                return func();
            }
            theLock.EnterWriteLock();
            try
            {
                return func();
            }
            finally
            {
                theLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The scope is disposed when the method returns or throws, which releases the lock; a Lock
        /// may be re-entered by the thread that holds it.
        /// </summary>
        public static void Do(this Lock theLock, Action action)
        {
            using var scope = theLock.EnterScope();
            action();
        }

        public static R Do<R>(this Lock theLock, Func<R> func)
        {
            using var scope = theLock.EnterScope();
            return func();
        }
    }
}
