/*
 * Runs one network's refresher tree on a dedicated background task. Each pass does a normal
 * refresh and times it. It then sleeps for the delay computed at 30% utilisation with a 200 ms
 * maximum interval, and records the result in the polling statistics. Cancel cancels a token
 * source linked to the parent token, which ends the loop. Restart sets a flag; whoever finishes
 * the loop (its finally block, or a Task.Run when the loop has already ended) calls StartPolling
 * to build a fresh token source, refresher and task. Pending full-refresh requests are carried
 * into the new tree. m_lock guards the swapping of these three objects.
 */
using Syraren.Utilities.WeakEvents;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.Logging;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Polling
{
	internal class NetworkPoller : INetworkPoller
	{
		private const double TARGET_NETWORK_UTILIZATION = 0.3;
		/// <summary>
		/// Restarted at the top of each pass; only the running loop uses it.
		/// </summary>
		private readonly Stopwatch m_stopwatch = new();
		private readonly WeakEvent<EventArgs> m_isCancelledChanged = new();
		private readonly PollingStatistics m_pollingStatistics;
		private readonly INetwork m_network;
		private readonly LinearDelayCalculator m_delayCalculator;
		private readonly CancellationToken m_parentCancellationToken;
		private readonly object m_lock = new();
		private bool m_disablePolling;
		/// <summary>
		/// Set by Restart and cleared by TryPerformPollingRestart once the new loop is running.
		/// </summary>
		private bool m_restartPolling;
		private IRefresher m_refresher = null!;
		private Task m_pollTask = null!;
		private CancellationTokenSource m_cancellationTokenSource = null!;

		public NetworkPoller(INetwork network, CancellationToken cancellation)
		{
			m_network = network;
			m_delayCalculator = new LinearDelayCalculator(TARGET_NETWORK_UTILIZATION, 200);
			m_parentCancellationToken = cancellation;
			m_pollingStatistics = new PollingStatistics();
			m_disablePolling = false;
			StartPolling();
		}

		/// <summary>
		/// m_pollTask is always assigned, because the constructor calls StartPolling.
		/// </summary>
		~NetworkPoller()
		{
			m_isCancelledChanged.Dispose();
			m_pollTask.Dispose();
		}

		/// <summary>
		/// Each call replaces the token source, the refresher tree and the task; if the parent
		/// token is already cancelled, the new task is left unstarted and polling is marked
		/// disabled.
		/// </summary>
		[MemberNotNull(nameof(m_refresher), nameof(m_pollTask), nameof(m_cancellationTokenSource))]
		private void StartPolling()
		{
			lock (m_lock)
			{
				m_disablePolling = false;
				// Linked, so cancelling the parent also cancels this source, while Cancel here
				// leaves the parent untouched.
				m_cancellationTokenSource?.Dispose();
				m_cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(m_parentCancellationToken);
				m_refresher = new NetworkRefresher(m_network, m_cancellationTokenSource.Token);

				// LongRunning is because this shouldn't have to get queued
				m_pollTask = new Task(PollLoop, m_cancellationTokenSource.Token, TaskCreationOptions.LongRunning);

				// Shouldn't happen, but this caused me pain
				if (IsParentCancellationRequested)
				{
					TekLogger.LogWarn("StartPolling() called while ParentCancellationToken is disabled (" + m_network.Name + ")");
					m_disablePolling = true;
					return;
				}

				m_pollTask.Start();
			}
		}

		public IWeakEvent<EventArgs> IsCancelledChanged => m_isCancelledChanged;

		public bool DisablePolling
		{
			get => m_disablePolling;
			// Setting false goes through Restart, which does nothing unless the poller is
			// currently cancelled.
			set
			{
				m_disablePolling = value;
				if (m_disablePolling)
				{
					Cancel();
				}
				else
				{
					Restart();
				}
			}
		}

		public string Name
		{
			get
			{
				lock (m_lock)
				{
					return m_refresher.Name;
				}
			}
		}

		public IPollingStatistics PollingStatistics => m_pollingStatistics;

		public bool IsCancelled
		{
			get
			{
				lock (m_lock)
				{
					return m_cancellationTokenSource.IsCancellationRequested;
				}
			}
		}

		public bool IsParentCancellationRequested => m_parentCancellationToken.IsCancellationRequested;

		public bool IsHalted
		{
			get
			{
				lock (m_lock)
				{
					return m_refresher.IsHalted;
				}
			}
		}

		public IRefresher Refresher
		{
			get
			{
				lock (m_lock)
				{
					return m_refresher;
				}
			}
		}

		public void Restart()
		{
			lock (m_lock)
			{
				// A restart applies only to a cancelled poller that has not been disabled.
				if (!IsCancelled || m_disablePolling)
				{
					return;
				}

				m_restartPolling = true;

				// The refresher has halted already and tried to restart but was prevented
				// TryPerformPollingRestart will finish the restart
				if (m_pollTask.IsCompleted)
				{
					Task.Run(() => { TryPerformPollingRestart(); });
				}
			}
		}

		public void Cancel()
		{
			lock (m_lock)
			{
				m_cancellationTokenSource.Cancel();
			}

			// Raised outside m_lock.
			OnIsCancelledChanged();
		}

		/// <summary>
		/// Runs a full pass on the calling thread under m_lock; the poll loop's own passes do not
		/// take m_lock.
		/// </summary>
		public void RefreshAll()
		{
			lock (m_lock)
			{
				m_refresher.Refresh(true);
			}
		}

		public void ResetPollingStatistics() => m_pollingStatistics.ResetStats();

		private void PollLoop()
		{
			try
			{
				while (!m_cancellationTokenSource.IsCancellationRequested)
				{
					m_stopwatch.Restart();

					m_refresher.Refresh(false);

					TimeSpan pollExecutionTime = m_stopwatch.Elapsed;
					TimeSpan sleepTime = m_delayCalculator.Calculate(pollExecutionTime);
					// Cancelling during the sleep throws OperationCanceledException, which ends
					// the loop before this pass's statistics are recorded.
					Task.Delay(sleepTime).Wait(m_cancellationTokenSource.Token);

					m_pollingStatistics.Update(pollExecutionTime, sleepTime, m_refresher.RefreshItemCount);
				}
			}
			catch (TaskCanceledException)
			{
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception e)
			{
				// Any other exception also ends the loop; it restarts only if a restart has been
				// flagged.
				TekLogger.LogWarn($"Unhandled polling error {e.Message}");
			}
			finally
			{
				m_pollingStatistics.Invalidate();
				// Runs on the old loop's thread after it exits, so the new task starts only after
				// the old loop has finished.
				TryPerformPollingRestart();
			}
		}

		private void TryPerformPollingRestart()
		{
			lock (m_lock)
			{
				if (!m_restartPolling)
				{
					return;
				}

				// Full-refresh requests belong to the old tree's NodeRefreshers, so they are
				// collected before StartPolling replaces the tree and are re-applied to the new
				// tree by node address.
				var nodesWithPendingFullRefresh = new List<NodeAddress>();
				GetNodesWithPendingFullRefresh(ref nodesWithPendingFullRefresh, m_refresher);

				StartPolling();

				foreach (IRefresher iRefresher in m_refresher.NestedRefreshers)
				{
					if (iRefresher is NodeRefresher nodeRefresher)
					{
						if (nodesWithPendingFullRefresh.Contains(nodeRefresher.Node.Address))
						{
							nodeRefresher.RequestFullRefresh();
						}
					}
				}

				// Unlike Cancel, this raises the event while m_lock is held.
				OnIsCancelledChanged();
				m_restartPolling = false;
			}
		}

		/// <summary>
		/// Descends through nested refreshers and stops at each NodeRefresher, without looking
		/// inside it.
		/// </summary>
		private void GetNodesWithPendingFullRefresh(ref List<NodeAddress> list, IRefresher rootRefresher)
		{
			if (rootRefresher is NodeRefresher nodeRefresher)
			{
				if (nodeRefresher.FullRefreshRequested)
				{
					list.Add(nodeRefresher.Node.Address);
				}
			}
			else
			{
				foreach (IRefresher refresher in rootRefresher.NestedRefreshers)
				{
					GetNodesWithPendingFullRefresh(ref list, refresher);
				}
			}
		}

		protected virtual void OnIsCancelledChanged() => m_isCancelledChanged.Invoke(this, EventArgs.Empty);
	}
}
