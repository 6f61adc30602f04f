/*
 * Refreshes a single EtherCAT parameter as a leaf of the refresh tree: partial passes touch it
 * only when something watches its value, and full passes always do. A failed refresh is logged as
 * a warning and rethrown so the enclosing network refresher can record it; this class keeps no
 * exceptions of its own.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class EcParamRefresher : RefresherBase
    {
        private readonly CancellationToken m_cancellationToken;
        private readonly IEcParameterBase m_parameter;
        private readonly Microsoft.Extensions.Logging.ILogger<EcParamRefresher> m_logger = Logging.LoggerFactorySingleton.Instance.CreateLogger<EcParamRefresher>();
        public override IWeakEvent<ClearView.Model.Polling.ExceptionEventArgs> NewException { get; } = new WeakEvent<ExceptionEventArgs>();
        public override IEnumerable<Exception> Exceptions {get;} = Enumerable.Empty<Exception>();

        public EcParamRefresher(IEcParameterBase parameter, CancellationToken cancellationToken)
        {
            m_parameter = parameter;
            m_cancellationToken = cancellationToken;
            // The name is the parameter's index as text.
            Name = parameter.Index.ToString();
        }

        public override string Name { get; }

        public override IEnumerable<IRefresher> NestedRefreshers => Enumerable.Empty<IRefresher>();

        public override bool IsHalted => m_cancellationToken.IsCancellationRequested;

        protected override void _Refresh(bool full)
        {
            if (IsHalted)
            {
                return;
            }

            // Partial polling skips parameters with no value watchers, so the background loop only
            // covers values that are observed.
            if (!full && !m_parameter.HasValueWatchers)
            {
                return;
            }
            
            try
            {
                m_parameter.Refresh();
                this.RefreshItemCount++;
            }
            catch (Exception e)
            {
                var message = $"Refresh of ECat parameter {m_parameter.Index} threw {e.GetType().Name}. Exception message: {e.Message}.";
                m_logger.LogWarning(message);
                // Rethrown after logging so the error reaches NetworkRefresher, which records and
                // publishes it.
                throw;
            }
        }
    }
}
