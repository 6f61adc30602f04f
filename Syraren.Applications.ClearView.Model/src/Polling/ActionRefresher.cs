/*
 * Leaf refresher that runs a delegate on each pass. It skips the call when cancellation is
 * requested or when the predicate rejects the pass's full flag, and it counts each completed call.
 */
using Syraren.Utilities.WeakEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Polling
{
	internal class ActionRefresher : RefresherBase
	{
		private readonly Action m_action;
		/// <summary>
		/// Receives the full flag of the pass; the first constructor installs a predicate that
		/// always accepts.
		/// </summary>
		private readonly Func<bool, bool> m_shouldRefresh;
		private readonly CancellationToken m_cancellationToken;

		public override IWeakEvent<ExceptionEventArgs> NewException { get; } = new WeakEvent<ExceptionEventArgs>();

		public ActionRefresher(string name, Action action, CancellationToken cancellationToken)
		{
			m_action = action;
			m_cancellationToken = cancellationToken;
			Name = name;
			m_shouldRefresh = _ => true;
		}

		public ActionRefresher(string name, Action action, Func<bool, bool> shouldRefresh, CancellationToken cancellationToken)
		{
			m_action = action;
			m_cancellationToken = cancellationToken;
			Name = name;
			m_shouldRefresh = shouldRefresh;
		}

		public override string Name { get; }
		public override IEnumerable<IRefresher> NestedRefreshers => Enumerable.Empty<IRefresher>();
		public override IEnumerable<Exception> Exceptions => Enumerable.Empty<Exception>();
		public override bool IsHalted => m_cancellationToken.IsCancellationRequested;

		protected override void InternalRefresh(bool full)
		{
			if (IsHalted)
			{
				return;
			}

			if (!m_shouldRefresh(full))
			{
				return;
			}

			m_action();
			// Counted only after the action returns; an exception thrown by the action propagates
			// to the caller and nothing is counted.
			++RefreshItemCount;
		}
	}
}
