/*
 * Base for polling items. Refresh claims any pending full-refresh request under a lock, zeroes
 * RefreshItemCount and runs the subclass's InternalRefresh outside the lock. RequestFullRefresh
 * may be called from another thread.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{
    public abstract class RefresherBase : IRefresher
    {
        private readonly object m_refreshLock = new object();
        public uint RefreshItemCount { get; protected set; }
        public bool FullRefreshRequested { get; private set; }

        protected abstract void InternalRefresh(bool full);

        public void Refresh(bool full = false)
        {
            lock (m_refreshLock)
            {
                // The flag is consumed so it applies to exactly one pass: after
                // RequestFullRefresh, the next Refresh(false) runs as full and the one after it
                // does not.
                if (FullRefreshRequested)
                {
                    full = true;
                    FullRefreshRequested = false;
                }
            }
            // Only the request flag is guarded by the lock; resetting the count and the refresh
            // itself run unlocked.
            RefreshItemCount = 0;
            InternalRefresh(full);
        }

        public void RequestFullRefresh()
        {
            lock (m_refreshLock)
            {
                FullRefreshRequested = true;
            }
        }

        public abstract IWeakEvent<ExceptionEventArgs> NewException { get; }

        public abstract IEnumerable<IRefresher> NestedRefreshers { get; }

        public abstract IEnumerable<Exception> Exceptions { get; }

        public abstract string Name { get; }

        public abstract bool IsHalted { get; }
    }
}
