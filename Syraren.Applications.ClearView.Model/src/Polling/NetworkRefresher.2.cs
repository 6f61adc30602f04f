/*
 * Refreshes each node of one network in turn. A node's failure becomes a logged warning, a stored
 * exception, an ExceptionEvent in the event collection and a NewException notification, and the
 * pass then moves to the next node. The node list is fixed when the refresher is built.
 * Cancellation is checked before each node, so a cancelled pass stops between nodes.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class NetworkRefresher : RefresherBase
    {
        private readonly INetwork m_network;
        private readonly CancellationToken m_cancellationToken;
        private readonly IEnumerable<IRefresher> m_refreshers;
        private readonly WeakEvent<ClearView.Model.Polling.ExceptionEventArgs> m_newException = new WeakEvent<ExceptionEventArgs>();
        private readonly ICollection<Exception> m_exceptions = new List<Exception>();
        private readonly Microsoft.Extensions.Logging.ILogger<NetworkRefresher> m_logger = LoggerFactorySingleton.Instance.CreateLogger<NetworkRefresher>();

        private readonly IEventCollection m_events;

        /// <summary>
        /// This constructor takes the event collection directly; the public one passes
        /// EventCollection.Instance.
        /// </summary>
        internal NetworkRefresher(INetwork network, CancellationToken cancellationToken, IEventCollection eventCollection)
        {
            m_events = eventCollection;
            m_network = network;
            m_cancellationToken = cancellationToken;
            try
            {
                var refreshers = new List<IRefresher>();
                foreach (var node in network.Nodes)
                {
                    var refresher = new NodeRefresher(node, cancellationToken);
                    refreshers.Add(refresher);
                }
                m_refreshers = refreshers;
            } catch (ObjectDisposedException)
            {
                // A network disposed while its nodes are read yields no children, so _Refresh does
                // nothing instead of the constructor failing.
                m_refreshers = new IRefresher[0];
            }
            this.Name = network.Name;
        }

        public NetworkRefresher(INetwork network, CancellationToken cancellationToken) :
            this(network, cancellationToken, EventCollection.Instance)
        {
        }

        public override IWeakEvent<ClearView.Model.Polling.ExceptionEventArgs> NewException => m_newException;
        
        public override string Name { get; }

        public override IEnumerable<IRefresher> NestedRefreshers => m_refreshers;

        public override IEnumerable<Exception> Exceptions => m_exceptions;

        public override bool IsHalted => m_cancellationToken.IsCancellationRequested;

        /// <summary>
        /// Exceptions from one node are handled and the loop continues, so one failing node does
        /// not stop the others in the same pass.
        /// </summary>
        protected override void _Refresh(bool full)
        {
            foreach (var nestedRefresher in NestedRefreshers)
            {
                if (IsHalted)
                {
                    return;
                }
                try
                {
                    nestedRefresher.Refresh(full);
                    // Adds the child's RefreshItemCount as read after that child's refresh.
                    this.RefreshItemCount += nestedRefresher.RefreshItemCount;
                }
                catch (AggregateException ex)
                {
                    // A separate catch makes the compiler pick the AggregateException overload,
                    // which unpacks the inner exceptions.
                    this.HandleException(ex);
                }
                catch (Exception ex)
                {
                    this.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Nested aggregates are flattened recursively; an aggregate holding one exception and
        /// another aggregate of two is handled as three exceptions.
        /// </summary>
        private void HandleException(AggregateException e)
        {
            foreach (var exception in e.InnerExceptions)
            {
                if (exception is AggregateException aggregateException)
                {
                    this.HandleException(aggregateException);
                } else
                {
                    this.HandleException(exception);
                }
            }

        }

        private void HandleException(Exception e)
        {
            var message = $"Refresh of Network {m_network.Name} threw Exception of type {e.GetType().Name}. " +
                $"Exception message: {e.Message}";
            m_logger.LogWarning(message);

            // Every handled exception is kept in this list and exposed through Exceptions.
            m_exceptions.Add(e);
            m_events.Add(new ExceptionEvent(e, m_network));
            m_newException.Invoke(this, new ExceptionEventArgs(e));
        }

    }
}
