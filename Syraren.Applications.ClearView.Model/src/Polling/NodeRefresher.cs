/*
 * Refreshes one node. At construction it builds two lists: every selected node parameter, all
 * EtherCAT parameters and a write-access ActionRefresher; and the real-time subset of these.
 * Full passes walk the first list and normal passes walk the subset. It halts when its token is
 * cancelled or the node is disposed.
 */
using Syraren.Utilities.WeakEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syraren.Applications.ClearView.Model.Nodes;
using sFnd = sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Polling
{
	internal class NodeRefresher : RefresherBase
	{
		private readonly CancellationToken m_cancellationToken;
		private readonly IEnumerable<IRefresher> m_rtRefreshers;

		public override IWeakEvent<ExceptionEventArgs> NewException { get; } = new WeakEvent<ExceptionEventArgs>();

		public NodeRefresher(INode node, CancellationToken cancellationToken)
		{
			Node = node;
			// For example, network 0 and node 2 give "Node 0, 2".
			Name = $"Node {Node.Address.Network}, {Node.Address.Node}";
			m_cancellationToken = cancellationToken;
			try
			{
				var list = new List<IRefresher>();
				var rtList = new List<IRefresher>();
				foreach (INodeParameterBase parameter in Node.NodeParameters)
				{
					// A parameter is kept if it has the RealTime flag, or if its type is not exactly
					// Advanced.
					if ((parameter.ParamType & sFnd.ParamTypes.RealTime) != 0
					    || parameter.ParamType != sFnd.ParamTypes.Advanced)
					{
						var paramRefresher = new NodeParamRefresher(Node, parameter, cancellationToken);
						list.Add(paramRefresher);
						// Only RealTime parameters are also polled on normal passes; the rest
						// are read only on full passes.
						if ((parameter.ParamType & sFnd.ParamTypes.RealTime) != 0)
						{
							rtList.Add(paramRefresher);
						}
					}
				}

				if (Node is IEcNode ecNode)
				{
					foreach (IEcParameterBase parameter in ecNode.EcParameters)
					{
						var ecParamRefresher = new EcParamRefresher(parameter, cancellationToken);
						list.Add(ecParamRefresher);
						// EtherCAT parameters go into both lists; on normal passes
						// EcParamRefresher still skips those that have no value watchers.
						rtList.Add(ecParamRefresher);
					}
				}

				var accessRefresher = new ActionRefresher(Name + " Write Access", Node.RefreshAccessLevel, cancellationToken);
				list.Add(accessRefresher);
				// Node.RefreshAccessLevel runs on every pass, full or not.
				rtList.Add(accessRefresher);

				NestedRefreshers = list;
				m_rtRefreshers = rtList;
			}
			catch (ObjectDisposedException)
			{
				NestedRefreshers = Array.Empty<IRefresher>();
				m_rtRefreshers = Array.Empty<IRefresher>();
			}
		}

		public override string Name { get; }
		public override IEnumerable<IRefresher> NestedRefreshers { get; }
		public override IEnumerable<Exception> Exceptions => Enumerable.Empty<Exception>();
		public override bool IsHalted => m_cancellationToken.IsCancellationRequested || Node.IsDisposed;

		public INode Node { get; }

		protected override void InternalRefresh(bool full)
		{
			// The subset is used when full is false.
			IEnumerable<IRefresher> refreshers = full ? NestedRefreshers : m_rtRefreshers;

			foreach (IRefresher refresher in refreshers)
			{
				if (IsHalted)
				{
					return;
				}

				refresher.Refresh(full);
				RefreshItemCount += refresher.RefreshItemCount;
			}
		}
	}
}
