/*
 * Root of one network's refresher tree. It creates a NodeRefresher for each node once, at
 * construction, and refreshes them in order with the pass's full flag, adding up their item
 * counts. An exception from one node is caught, so the remaining nodes are still refreshed in that
 * pass. Each caught exception is logged, added to Exceptions, sent to the message window and
 * raised through NewException.
 */
using Syraren.Utilities.WeakEvents;
using System;
using System.Collections.Generic;
using System.Threading;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.Logging;
using Syraren.Applications.ClearView.Model.Helpers;

namespace Syraren.Applications.ClearView.Model.Polling
{
	internal class NetworkRefresher : RefresherBase
	{
		private readonly INetwork m_network;
		private readonly CancellationToken m_cancellationToken;
		private readonly IEnumerable<IRefresher> m_refreshers;
		private readonly WeakEvent<ExceptionEventArgs> m_newException = new();
		private readonly List<Exception> m_exceptions = new();

		public NetworkRefresher(INetwork network, CancellationToken cancellationToken)
		{
			m_network = network;
			m_cancellationToken = cancellationToken;
			try
			{
				var list = new List<IRefresher>();
				foreach (INode node in network.Nodes)
				{
						IRefresher refresher = new NodeRefresher(node, cancellationToken);
						list.Add(refresher);
				}

				m_refreshers = list;
			}
			catch (ObjectDisposedException)
			{
				m_refreshers = Array.Empty<IRefresher>();
			}

			Name = network.Name;
		}

		~NetworkRefresher()
		{
			m_newException.Dispose();
		}

		public override IWeakEvent<ExceptionEventArgs> NewException => m_newException;
		public override string Name { get; }
		public override IEnumerable<IRefresher> NestedRefreshers => m_refreshers;
		/// <summary>
		/// Grows across passes; nothing in this class removes entries.
		/// </summary>
		public override IEnumerable<Exception> Exceptions => m_exceptions;
		public override bool IsHalted => m_cancellationToken.IsCancellationRequested;

		protected override void InternalRefresh(bool full)
		{
			foreach (IRefresher refresher in NestedRefreshers)
			{
				// Checked before each node, so a cancellation stops the pass between nodes.
				if (IsHalted)
				{
					return;
				}

				try
				{
					refresher.Refresh(full);
					// Only a child that returns normally adds its count.
					RefreshItemCount += refresher.RefreshItemCount;
				}
				catch (AggregateException e)
				{
					HandleException(e);
				}
				catch (Exception e)
				{
					HandleException(e);
				}
			}
		}

		/// <summary>
		/// Flattens nested aggregates, so Aggregate[Aggregate[A, B], C] handles A, B and C one at a
		/// time.
		/// </summary>
		private void HandleException(AggregateException e)
		{
			foreach (Exception inner in e.InnerExceptions)
			{
				if (inner is AggregateException ae)
				{
					HandleException(ae);
				}
				else
				{
					HandleException(inner);
				}
			}
		}

		private void HandleException(Exception e)
		{
			TekLogger.LogError($"Refresh of Network {m_network.Name}" +
				                $" threw Exception of type {e.GetType().Name}. Exception message: {e.Message}");
			m_exceptions.Add(e);

			MessageWindowLogger.LogMessage(e, m_network);
			m_newException.Invoke(this, new ExceptionEventArgs(e));
		}
	}
}
