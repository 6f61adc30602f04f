/*
 * Refreshes one node's parameters. At construction it builds one refresher per regular parameter,
 * one per EtherCAT parameter and one for the write-access level, plus a second list holding the
 * real-time subset. Full passes use every child. Partial passes use only the subset, which always
 * includes the EtherCAT and write-access refreshers. Exceptions from children are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class NodeRefresher : RefresherBase
    {
        private readonly CancellationToken m_cancellationToken;
        private readonly IEnumerable<IRefresher> m_rtRefreshers;

        public override IWeakEvent<ClearView.Model.Polling.ExceptionEventArgs> NewException { get; } = new WeakEvent<ExceptionEventArgs>();

        public NodeRefresher(INode node, CancellationToken cancellationToken)
        {
            // Built from the two parts of the node address, in the form "Node {network}, {node}".
            Name = $"Node {node.Address.Network}, {node.Address.Node}";
            // Assigned before the loops below, because they read Node.Parameters and
            // Node.EcParameters.
            Node = node;
            m_cancellationToken = cancellationToken;
            try
            {
                var refreshers = new List<IRefresher>();
                var rtRefreshers = new List<IRefresher>();
                foreach (var parameter in Node.Parameters)
                {
                    var refresher = new ParamRefresher(Node, parameter, cancellationToken);
                    refreshers.Add(refresher);
                    // A parameter joins the partial set only when its ParamType has the RealTime
                    // flag; other parameters refresh only on full passes.
                    if ((parameter.ParamType & ParameterAttributes.RealTime) != 0)
                    {
                        rtRefreshers.Add(refresher);
                    }
                }

                foreach (var ecParam in Node.EcParameters)
                {
                    var refresher = new EcParamRefresher(ecParam, cancellationToken);
                    refreshers.Add(refresher);
                    rtRefreshers.Add(refresher);
                }

                // Uses the constructor without a predicate, so the access level is refreshed on
                // every pass.
                var writeAccessRefresher = new ActionRefresher($"{Name} Write Access", Node.RefreshAccessLevel, cancellationToken);
                refreshers.Add(writeAccessRefresher);
                rtRefreshers.Add(writeAccessRefresher);

                this.NestedRefreshers = refreshers;
                m_rtRefreshers = rtRefreshers;
            } catch (ObjectDisposedException)
            {
                // A node disposed while its parameters are read gets empty lists, so every pass
                // does nothing.
                this.NestedRefreshers = new IRefresher[0];
                m_rtRefreshers = new IRefresher[0];
            }
        }

        public override string Name { get; }

        public override IEnumerable<IRefresher> NestedRefreshers { get; }

        public override IEnumerable<Exception> Exceptions => Enumerable.Empty<Exception>();

        /// <summary>
        /// Also halts when the node is disposed, so a disposed node stops without cancelling the
        /// whole network.
        /// </summary>
        public override bool IsHalted => m_cancellationToken.IsCancellationRequested || Node.IsDisposed;

        public INode Node { get; }

        protected override void _Refresh(bool full)
        {
            var refreshers = full ? NestedRefreshers : m_rtRefreshers;
            foreach (var nestedRefresher in refreshers)
            {
                // Checked before each child, so cancellation or disposal skips the rest of this
                // pass.
                if (!IsHalted)
                {
                    nestedRefresher.Refresh(full);
                    this.RefreshItemCount += nestedRefresher.RefreshItemCount;
                }
            }
        }
    }
}
