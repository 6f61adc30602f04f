/*
 * Base for refreshers. Refresh takes any pending full-refresh request under a lock, zeroes
 * RefreshItemCount, then calls the subclass's _Refresh with the resulting flag. RequestFullRefresh
 * only sets the flag, so the request takes effect at the next Refresh call.
 */
using System.Collections.Generic;
using Syraren.Utilities.WeakEvents;


namespace Syraren.Applications.ClearView.Model.Polling
{
	public abstract class RefresherBase : IRefresher
	{
		private readonly object m_refreshLock = new object();

		public abstract IWeakEvent<ExceptionEventArgs> NewException { get; }
		public abstract IEnumerable<IRefresher> NestedRefreshers { get; }
		public abstract IEnumerable<System.Exception> Exceptions { get; }
		public abstract string Name { get; }
		public uint RefreshItemCount { get; protected set; }
		public bool FullRefreshRequested { get; private set; }
		public abstract bool IsHalted { get; }

		public void Refresh(bool full = false)
		{
			lock (m_refreshLock)
			{
				// The check and clear happen together under the lock, so a pending request is
				// consumed by exactly one Refresh call.
				if (FullRefreshRequested)
				{
					full = true;
					FullRefreshRequested = false;
				}
			}
			// The lock guards only the request flag, so the count reset and _Refresh run outside
			// it.
			RefreshItemCount = 0;
			_Refresh(full);
		}

		public void RequestFullRefresh()
		{
			lock (m_refreshLock)
			{
				FullRefreshRequested = true;
			}
		}

		protected abstract void _Refresh(bool full);
	}
}
